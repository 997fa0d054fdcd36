/*
 * Shows the stored notifications and keeps their unread state in step with the notification
 * service. Each navigation to the page reloads everything from the service and replaces the
 * collection as a whole, and that replacement recomputes the empty and unread flags in the
 * Notifications setter. Marking all as read writes through the service and then reloads. Tapping
 * one item updates only that item and recomputes only the unread flag.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using CyneZa.Interfaces.Services;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.ViewModels;

public class NotificationsViewModel : ViewModelBase
{
    private readonly INotificationService _notificationService;
    private readonly INavigationService _navigationService;
    private readonly ILogger<NotificationsViewModel> _log;
    private bool _hasUnread;

    public ObservableCollection<NotificationItemViewModel> Notifications
    {
        get => _notifications;
        // Empty and unread flags are derived here, so they follow the list only when the
        // collection is replaced through this setter; adding to or removing from the existing
        // collection leaves them unchanged.
        set
        {
            SetProperty(ref _notifications, value);
            IsEmptyList = value.Count == 0;
            HasUnread = value.Any(n => !n.IsRead);
        }
    }

    public bool IsEmptyList
    {
        get => _isEmptyList;
        set => SetProperty(ref _isEmptyList, value);
    }

    public bool HasUnread
    {
        get => _hasUnread;
        set => SetProperty(ref _hasUnread, value);
    }

    public ICommand BackCommand { get; }
    public ICommand MarkAllAsReadCommand { get; }
    public ICommand ItemTappedCommand { get; }

    private ObservableCollection<NotificationItemViewModel> _notifications = new ObservableCollection<NotificationItemViewModel>();
    /// <summary>
    /// Starts true to match the empty initial collection before the first load.
    /// </summary>
    private bool _isEmptyList = true;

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
        // Loads before the base call; a failed load is logged inside LoadNotifications and does
        // not stop navigation.
        await LoadNotifications();
        await base.OnNavigatingTo(parameter);
    }

    internal async Task LoadNotifications()
    {
        try
        {
            var notifications = await _notificationService.GetAllAsync();
            // Each service entity becomes a new item view model, so setting IsRead on an item
            // later does not change the entity.
            var items = notifications.Select(n => new NotificationItemViewModel
            {
                Id = n.Id,
                MessageKey = n.MessageKey,
                MessageArguments = n.MessageArguments,
                Timestamp = n.Timestamp,
                IsRead = n.IsRead
            }).ToList();

            Notifications = new ObservableCollection<NotificationItemViewModel>(items);
        }
        catch (Exception ex)
        {
            // On failure the previous collection and flags are left as they were.
            _log.LogError(ex, "Error loading notifications");
        }
    }

    private async Task OnMarkAllAsRead()
    {
        try
        {
            await _notificationService.MarkAllAsReadAsync();
            // Reloading rebuilds every item from the service, so the read state shown is what the
            // service now reports.
            await LoadNotifications();
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error marking all notifications as read");
        }
    }

    private async Task OnItemTapped(NotificationItemViewModel item)
    {
        if (item == null) return;

        try
        {
            // Items that are already read make no service call.
            if (!item.IsRead)
            {
                await _notificationService.MarkAsReadAsync(item.Id);
                // The local flag is set only after the service call succeeds; if the call throws,
                // the item stays unread.
                item.IsRead = true;
                // Only HasUnread is recomputed here, because tapping removes no item and so cannot
                // change IsEmptyList.
                HasUnread = Notifications.Any(n => !n.IsRead);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error marking notification as read");
        }
    }
}
