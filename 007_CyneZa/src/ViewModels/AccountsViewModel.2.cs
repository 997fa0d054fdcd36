/*
 * Keeps the accounts list in step with storage. It loads stored OTP entries through the entries
 * service and reconciles them into a collection of OtpViewModel items, reusing existing items by
 * Id, adding new ones and disposing removed ones. All items share one one-second timer, which is
 * stopped when the app goes to sleep and started again on resume after every item refreshes its
 * code. Commands open the edit page for a tapped item, start the scanner flow after a camera
 * permission check, or report a copied code with a toast and a diagnostics event.
 */
using BarcodeScanning;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;
using CyneZa.ViewModels.OtpViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Collections.ObjectModel;
using System.Timers;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace CyneZa.ViewModels;

public class AccountsViewModel : ViewModelBase
{
    private readonly IOtpEntriesService _otpEntriesService;
    private readonly INavigationService _navigationService;
    private readonly IPhoneInfoService _phoneInfoService;
    private readonly IPopUpsManager _popUpsManager;
    private readonly IDiagnosticService _diagnosticService;
    private readonly ILogger<WorkstationsViewModel> _log;

    /// <summary>
    /// Single 1000 ms auto-resetting timer handed to every OtpViewModel created in
    /// UpdateOtpViewModels, so all items tick from one source.
    /// </summary>
    private readonly Timer _timer;
    private ObservableCollection<OtpViewModel> _otpViewModels;
    private bool _isEmptyList;

    #region Properties

    public ICommand ItemSelectedCommand { get; }

    public ICommand AddCommand { get; }

    public ICommand OtpCopiedCommand { get; }


    public ObservableCollection<OtpViewModel> OtpViewModels
    {
        get => _otpViewModels;
        // IsEmptyList is recomputed here only when the whole collection is replaced; Insert and
        // Remove elsewhere do not run this setter, so those paths set IsEmptyList themselves.
        set
        {
            SetProperty(ref _otpViewModels, value);
            IsEmptyList = value.Count == 0;
        }
    }

    public bool IsEmptyList
    {
        get => _isEmptyList;
        set => SetProperty(ref _isEmptyList, value);
    }
    #endregion

    public AccountsViewModel(IOtpEntriesService otpEntriesService,
                             IPhoneInfoService phoneInfoService,
                             IPopUpsManager popUpsManager,
                             INavigationService navigationService,
                             IDiagnosticService diagnosticService,
                             ILogger<WorkstationsViewModel> log)
    {
        _otpEntriesService = otpEntriesService;
        _phoneInfoService = phoneInfoService;
        _popUpsManager = popUpsManager;
        _navigationService = navigationService;
        _diagnosticService = diagnosticService;
        _log = log;

        _timer = new Timer(1000);
        _timer.AutoReset = true;

        AddCommand = new Command(async () => await Create());
        // The selected item arrives as an object and is cast to OtpViewModel; the navigation
        // itself runs on a thread-pool task.
        ItemSelectedCommand = new Command((otpViewModel) => Task.Run(() => OnItemSelected((OtpViewModel)otpViewModel)));
        OtpCopiedCommand = new Command(() => Task.Run(OnOtpCopied));

        OtpViewModels = new ObservableCollection<OtpViewModel>();

        AppStateContainer.IsOnSleepChanged += AppStateContainer_IsOnSleepChanged;
    }

    private async void OnOtpCopied()
    {
        try
        {
            var isNotificationsEnable = false;
            isNotificationsEnable = true;
            if (isNotificationsEnable is true)
            {
                await _popUpsManager.ShowCopiedToast();
            }
            _diagnosticService.TrackEvent("OTPCodeCopied");
        }
        catch (Exception ex)
        {
            _log.LogError(ex.Message);
        }  
    }

    private async void OnItemSelected(OtpViewModel otpViewModel)
    {
        await _navigationService.NavigateToPage<EditOtpEntryPage>(otpViewModel.Id);
    }

    /// <summary>
    /// Opens the scanner only when the required permission is granted; otherwise a popup offers to
    /// jump to system settings through OnOpenSettings.
    /// </summary>
    private async Task Create()
    {
        bool isPermissionGranted = await Methods.AskForRequiredPermissionAsync();
        if (isPermissionGranted)
        {
            await _navigationService.NavigateToPage<OtpScannerPage>();
        }
        else
        {
            await _popUpsManager.ShowConfirmationPopup(
                title: LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Title"],
                description: LocalizedResources.Instance["ConfirmationPopup.CameraAccess.Description"],
                action: LocalizedResources.Instance["Button.Settings"],
                actionMethod: OnOpenSettings,
                closeMethod: null);
        }
    }

    private async Task OnOpenSettings()
    {
        try
        {
            // Closes every popup first, then opens this app's page in system settings; a failure
            // is logged and tracked, not rethrown.
            await _popUpsManager.CloseAllPopups();
            AppInfo.Current.ShowSettingsUI();
        }
        catch (Exception ex)
        {
            _log.LogError("Error when opening system settings: {exceptionMessage}", ex.Message);
            _diagnosticService.TrackError(ex);
        }
    }

    void AppStateContainer_IsOnSleepChanged(object sender, bool isOnSleep)
    {
        if (isOnSleep)
            OnAppWentToSleep();
        else
            OnAppResumed();
    }

    void OnAppWentToSleep()
    {
        _timer.Stop();
    }

    /// <summary>
    /// Each item refreshes its displayed code before the shared timer starts ticking again.
    /// </summary>
    void OnAppResumed()
    {
        foreach (var otpViewModel in OtpViewModels)
        {
            otpViewModel.ShowCode();           
        }
        _timer.Start();
    }

    #region OTPEntries

    /// <summary>
    /// Expects entries ordered oldest first. Each new item is inserted at index 0, so for entries A
    /// (older) then B the list becomes [A] and then [B, A], with the newest on top. Existing items
    /// are matched by Id and updated in place.
    /// </summary>
    private void UpdateOtpViewModels(List<OtpEntryModel> otpEntries)
    {
        try
        {
            _timer.Reset();
            //Add new
            foreach (var otpEntry in otpEntries)
            {
                OtpViewModel otpViewModel = OtpViewModels.FirstOrDefault(viewModel => viewModel.Id == otpEntry.Id);

                //Add
                if (otpViewModel == null)
                {
                    var newEntry = new OtpViewModel(otpEntry, _timer, _otpEntriesService, _diagnosticService, _log);
                    // Collection changes are posted to the main thread because the bound
                    // collection drives the UI.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        OtpViewModels.Insert(0, newEntry);
                        IsEmptyList = OtpViewModels.Count == 0;
                    });

                }
                //Already exist
                else
                {
                    otpViewModel.Update(otpEntry);
                }

            }

            //Remove deleted
            foreach (var otpViewModel in OtpViewModels.ToList())
            {
                if (otpEntries.Any(o => o.Id == otpViewModel.Id) == false)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        otpViewModel.Dispose();
                        OtpViewModels.Remove(otpViewModel);
                        IsEmptyList = OtpViewModels.Count == 0;
                    });
                }
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex.Message);
        }
       
    }

    /// <summary>
    /// Starts from a new empty collection, so every entry becomes a fresh item; a null result from
    /// GetAll is treated as no entries.
    /// </summary>
    public async override Task OnNavigatingTo(object parameter)
    {
        OtpViewModels = new ObservableCollection<OtpViewModel>();
        var otpEntries = (await _otpEntriesService.GetAll()) ?? new List<OtpEntryModel>();
        UpdateOtpViewModels(otpEntries.OrderBy(o => o.CreationDateTime).ToList());
    }

    /// <summary>
    /// Unlike OnNavigatingTo, keeps the current items and only applies the difference with the
    /// stored entries.
    /// </summary>
    public override async Task OnReturnedTo()
    {
        var otpEntries = (await _otpEntriesService.GetAll()) ?? new List<OtpEntryModel>();
        UpdateOtpViewModels(otpEntries.OrderBy(o => o.CreationDateTime).ToList());
    }

    #endregion
}
