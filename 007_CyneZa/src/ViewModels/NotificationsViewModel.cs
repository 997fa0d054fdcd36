/*
 * Shows the notification list and lets the user mark entries as read. On navigation,
 * LoadNotifications fetches every entity from the notification service, maps each one into a
 * NotificationItemViewModel and replaces the whole Notifications collection, whose setter
 * recomputes IsEmptyList and HasUnread. Marking all as read goes through the service and then
 * reloads the list. Tapping an unread item marks it through the service and updates only that item
 * and HasUnread in place.
 */
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CyneZa.ViewModels;

public class NotificationsViewModel : ViewModelBase
{
    readonly INotificationService _notificationService;
    readonly INavigationService _navigationService;
    readonly ILogger<NotificationsViewModel> _log;

    // VIEW HELPERS

    ObservableCollection<NotificationItemViewModel> _notifications = new ObservableCollection<NotificationItemViewModel>();
    /// <summary>
    /// The flags are refreshed only when a new collection is assigned; adding or removing items in
    /// place leaves IsEmptyList and HasUnread unchanged. Assigning null throws on value.Count.
    /// </summary>
    public ObservableCollection<NotificationItemViewModel> Notifications
    {
        get => _notifications;
        set
        {
            SetProperty(ref _notifications, value);
            IsEmptyList = value.Count == 0;
            HasUnread = value.Any(n => !n.IsRead);
        }
    }
    /// <summary>
    /// Starts true to match the empty collection above, until Notifications is first assigned.
    /// </summary>
    bool _isEmptyList = true;
    public bool IsEmptyList
    {
        get => _isEmptyList;
        set => SetProperty(ref _isEmptyList, value);
    }
    bool _hasUnread;
    public bool HasUnread
    {
        get => _hasUnread;
        set => SetProperty(ref _hasUnread, value);
    }

    // TAP/CLICK ACTION HANDLERS

    public ICommand BackCommand { get; }
    public ICommand MarkAllAsReadCommand { get; }
    public ICommand ItemTappedCommand { get; }

    public NotificationsViewModel(INotificationService notificationService,
        INavigationService navigationService,
        ILogger<NotificationsViewModel> log)
    {
        _notificationService = notificationService;
        _navigationService = navigationService;
        _log = log;

        BackCommand = new Command(async () => await _navigationService.NavigateBack());
        MarkAllAsReadCommand = new Command(async () => await OnMarkAllAsRead());
        ItemTappedCommand = new Command<NotificationItemViewModel>(async (item) => await OnItemTapped(item));
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        // The list loads before the base handler runs. LoadNotifications logs its own failures, so
        // navigation continues with the previous list.
        await LoadNotifications();
        await base.OnNavigatingTo(parameter);
    }

    internal async Task LoadNotifications()
    {
        try
        {
            var entities = await _notificationService.GetAllAsync();
            var list = entities.Select(n => new NotificationItemViewModel
            {
                Id = n.Id,
                MessageKey = n.MessageKey,
                MessageArguments = n.MessageArguments,
                Timestamp = n.Timestamp,
                IsRead = n.IsRead
            }).ToList();

            // Replacing the collection rather than filling it goes through the setter, so both
            // flags follow the new list.
            Notifications = new ObservableCollection<NotificationItemViewModel>(list);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error loading notifications");
        }
    }

    async Task OnMarkAllAsRead()
    {
        try
        {
            await _notificationService.MarkAllAsReadAsync();
            // Reloads so each item's IsRead comes from the service. If the mark call throws, the
            // reload is skipped and the list stays as it was.
            await LoadNotifications();
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error marking all notifications as read");
        }
    }

    async Task OnItemTapped(NotificationItemViewModel item)
    {
        if (item == null)
            return;

        try
        {
            // Already-read items cause no service call. The item changes locally only after the
            // service call succeeds, and HasUnread is recomputed here because the Notifications
            // setter is not involved.
            if (!item.IsRead)
            {
                await _notificationService.MarkAsReadAsync(item.Id);
                item.IsRead = true;
                HasUnread = Notifications.Any(n => !n.IsRead);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error marking notification as read");
        }
    }
}
