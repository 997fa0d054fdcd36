/*
 * Drives the settings screen. It holds bindable state for the rows and one command per row. Each
 * command starts its handler on a thread-pool task, and the handler navigates, shows a popup or
 * toast, toggles biometrics, erases data or shares logs. Work that touches the UI or platform UI
 * is posted back through MainThread. OnNavigatingTo loads the biometric state, SSO row visibility
 * and language name, and registers for SSO visibility messages; OnNavigatedFrom unregisters, so
 * each visit pairs one registration with one removal. _savedIsBiometricEnabled holds the last
 * committed biometric value so a cancelled or failed toggle can revert the bound switch.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Popups.LanguageSettings;
using CommunityToolkit.Mvvm.Messaging;
using MetroLog.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// The settings tab (formerly the profile page): each row opens a settings page, a popup or a link.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        readonly INavigationService _navigationService;
        readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Used only to resolve the language popup when its command runs.
        /// </summary>
        readonly IServiceProvider _serviceProvider;
        readonly IToastsManager _toastsManager;
        readonly IDiagnosticService _diagnosticService;
        readonly IWipeDataService _wipeDataService;
        readonly IPopUpsManager _popUpsManager;
        readonly ILogger<SettingsViewModel> _log;

        private string _userName;
        private bool _hasUserName;
        private bool _isBiometricAvailable;
        private bool _isBiometricEnabled;
        /// <summary>
        /// Last biometric value committed to the authentication service. The binding changes
        /// IsBiometricEnabled before the command runs, so comparing the two reveals a user toggle
        /// and gives the value to restore.
        /// </summary>
        bool _savedIsBiometricEnabled;
        private string _serverAddress;
        private bool _isServerConnected;
        private string _currentLanguageName;
        private bool _isSSOAccountsEnabled;

        public bool IsSSOAccountsEnabled
        {
            get => _isSSOAccountsEnabled;
            set => SetProperty(ref _isSSOAccountsEnabled, value);
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }
        public bool HasUserName
        {
            get => _hasUserName;
            set => SetProperty(ref _hasUserName, value);
        }
        public bool IsBiometricAvailable
        {
            get => _isBiometricAvailable;
            set => SetProperty(ref _isBiometricAvailable, value);
        }
        public bool IsBiometricEnabled
        {
            get => _isBiometricEnabled;
            set => SetProperty(ref _isBiometricEnabled, value);
        }
        public string ServerAddress
        {
            get => _serverAddress;
            set => SetProperty(ref _serverAddress, value);
        }
        public bool IsServerConnected
        {
            get => _isServerConnected;
            set => SetProperty(ref _isServerConnected, value);
        }
        public string CurrentLanguageName
        {
            get => _currentLanguageName;
            set => SetProperty(ref _currentLanguageName, value);
        }

        /// <summary>
        /// Read from AppInfo on every get, so it needs no field or change notification.
        /// </summary>
        public string AppVersion => AppInfo.VersionString;

        public Command ChangePinCommand { get; }
        public Command ChangeBiometricCommand { get; }
        public Command QuickStartGuideCommand { get; }
        public Command HelpCommand { get; }
        public Command AboutAppCommand { get; }
        public Command EraseAllDataCommand { get; }
        public Command ChangeLanguageCommand { get; }
        public Command SendReportCommand { get; }
        public Command AdvancedSettingsCommand { get; }
        public Command SSOAccountsPressedCommand { get; }
        public Command InterfaceSettingsCommand { get; }
        public Command SecuritySettingsCommand { get; }
        public Command NotificationsCommand { get; }

        public SettingsViewModel(INavigationService navigationService,
            IWipeDataService wipeDataService,
            IPopUpsManager popUpsManager,
            IAuthenticationService authenticationService,
            IServiceProvider serviceProvider,
            IToastsManager toastsManager,
            IDiagnosticService diagnosticService,
            ILogger<SettingsViewModel> log)
        {
            _navigationService = navigationService;
            _wipeDataService = wipeDataService;
            _popUpsManager = popUpsManager;
            _authenticationService = authenticationService;
            _serviceProvider = serviceProvider;
            _toastsManager = toastsManager;
            _diagnosticService = diagnosticService;
            _log = log;

            // Task.Run starts each handler on a thread-pool thread and the returned task is not
            // awaited, so Execute returns at once and any exception escaping a handler is not seen
            // by the command.
            ChangePinCommand = new Command(() => Task.Run(OnChangePinPressed));
            ChangeBiometricCommand = new Command(() => Task.Run(OnChangeBiometric));
            QuickStartGuideCommand = new Command(() => Task.Run(OnQuickStartGuide));
            HelpCommand = new Command(() => Task.Run(OnHelp));
            AboutAppCommand = new Command(() => Task.Run(OnAboutApp));
            EraseAllDataCommand = new Command(() => Task.Run(OnEraseAllData));
            ChangeLanguageCommand = new Command(() => Task.Run(OnChangeLanguage));
            SendReportCommand = new Command(() => Task.Run(OnSendReport));
            AdvancedSettingsCommand = new Command(() => Task.Run(OnAdvancedSettings));
            SSOAccountsPressedCommand = new Command(() => Task.Run(OnSSOAccountsPressed));
            // These three rows have no handler method; the navigation call is made inline.
            InterfaceSettingsCommand = new Command(() => Task.Run(() => _navigationService.NavigateToPage<InterfaceSettingsPage>()));
            SecuritySettingsCommand = new Command(() => Task.Run(() => _navigationService.NavigateToPage<SecuritySettingsPage>()));
            NotificationsCommand = new Command(() => Task.Run(() => _navigationService.NavigateToPage<NotificationsPage>()));
        }

        async Task OnChangePinPressed()
        {
            try
            {
                // The change-PIN feature is locked while the incorrect-PIN counter is 3 or more: a
                // count of 2 navigates to ChangePinPage, while 3 shows a five-second error toast.
                var pinCounter = await _authenticationService.GetCounterForIncorrectPinEntries();
                if (pinCounter >= 3)
                {
                    await _toastsManager.ShowErrorToastAsync(LocalizedResources.Instance["Toast.Error.ChangePin.LockedFeature"], displayDuration: 5000);
                }
                else
                {
                    await _navigationService.NavigateToPage<ChangePinPage>();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user gets no message.
                _log.LogError(ex.Message);
            }
        }

        async Task OnSSOAccountsPressed()
        {
            await _navigationService.NavigateToPage<SSOAccountsPage>();
        }

        async Task OnQuickStartGuide()
        {
            // Reopens onboarding with two boolean arguments whose meaning is defined by the
            // navigation service.
            await _navigationService.NavigateToPage<OnboardingPage>(true, false);
        }

        void OnHelp()
        {
            try
            {
                // Only Android gets the Android guide; every other platform gets the iOS guide.
                var helpUrl = DeviceInfo.Platform == DevicePlatform.Android
                    ? "https://help.authapp.example/user-guide/android-guide"
                    : "https://help.authapp.example/user-guide/ios-guide";

                // The browser is opened on the main thread because this handler runs on the thread
                // pool. BeginInvokeOnMainThread does not wait, so errors from OpenAsync are not
                // caught by this try.
                MainThread.BeginInvokeOnMainThread(async () =>
                    await Browser.OpenAsync(helpUrl));
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        async Task OnAboutApp()
        {
            await _navigationService.NavigateToPage<AboutAppPage>();
        }

        async Task OnAdvancedSettings()
        {
            await _navigationService.NavigateToPage<AdvancedSettingsPage>();
        }

        void OnChangeBiometric()
        {
            // Runs on the main thread because it reads and may reset the bound switch and triggers
            // the biometric prompt.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // If value has been changed by user
                    if (_savedIsBiometricEnabled != IsBiometricEnabled
                        && await _authenticationService.IsAvailableBiometric())
                    {
                        // Both directions require a successful biometric check before anything is
                        // committed. For example, with saved false the user switches on: success
                        // calls EnableBiometric and saved becomes true, while failure puts the
                        // switch back to false. If biometrics are unavailable, the toggle is left
                        // as the user set it.
                        if (await _authenticationService.AuthenticateBiometric())
                        {
                            if (IsBiometricEnabled)
                            {
                                _authenticationService.EnableBiometric();
                            }
                            else
                            {
                                _authenticationService.DisableBiometric();
                                // Turning biometrics off also wipes the stored PIN.
                                _authenticationService.WipePin();
                            }

                            _savedIsBiometricEnabled = IsBiometricEnabled;
                        }
                        else
                        {
                            // Restore old value
                            IsBiometricEnabled = _savedIsBiometricEnabled;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error changing biometric setting");
                    // Any exception also reverts the switch to the last committed value.
                    IsBiometricEnabled = _savedIsBiometricEnabled;
                }
            });
        }

        async Task OnEraseAllData()
        {
            try
            {
                // The erase runs only through the confirm callback; choosing cancel does nothing
                // further.
                await _popUpsManager.ShowNativeWarningConfirmationPopup(
                    LocalizedResources.Instance["Label.LogoutConfirmation.Title"],
                    LocalizedResources.Instance["Label.LogoutConfirmation.Message"],
                    LocalizedResources.Instance["NavigationPage.ToolbarItem.Logout"],
                    LocalizedResources.Instance["Button.Cancel"],
                    async () => { await OnEraseAllDataConfirmed(); });
            }
            catch (Exception ex)
            {
                _log.LogError("Occured exception while wiping all data from app: " + ex.Message);
            }
        }

        async Task OnEraseAllDataConfirmed()
        {
            try
            {
                try
                {
                    _log.LogInformation("User action: Manual data wipe via profile settings");
                    // The loading popup stays up during the wipe, and the finally block closes all
                    // popups whether the wipe succeeded or failed.
                    await _popUpsManager.ShowLoadingPopup();
                    await _wipeDataService.WipeAllData();
                    // After the wipe, onboarding becomes the root page. The erase event is tracked
                    // only if the wipe and navigation both completed.
                    await _navigationService.SetRootPage<OnboardingPage>();
                    _log.LogInformation("User-initiated data erase completed successfully");
                    _diagnosticService.TrackEvent("DataIsErased");
                }
                catch (Exception ex)
                {
                    _log.LogError("Occured exception while wiping all data from app: " + ex.Message);
                    _diagnosticService.TrackError(ex);
                }
            }
            finally
            {
                await _popUpsManager.CloseAllPopups();
            }
        }

        async Task OnChangeLanguage()
        {
            // Resolved from the container on each press, so a new or shared instance depends on
            // how the popup is registered.
            var languageSettingsPopup = _serviceProvider.GetService<LanguageSettingsPopup>();
            await _popUpsManager.ShowSimplePopup(languageSettingsPopup);
        }

        async Task OnSendReport()
        {
            try
            {
                // Force delete any existing cached log files
                var cacheDir = new DirectoryInfo(FileSystem.CacheDirectory);
                // Clears earlier archives from the cache so only the new one remains. A file that
                // cannot be deleted is logged and skipped.
                foreach (var file in cacheDir.GetFiles("*_logs.zip"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        // Log error but don't throw - continue with next file
                        _log.LogWarning($"Failed to delete old log file {file.Name}: {ex.Message}");
                    }
                }

                var logController = new LogController();
                // The using declaration keeps the stream open until the method ends, after it has
                // been copied to disk.
                using var compressedLogs = await logController.GetCompressedLogs();

                // With no archive, a toast is shown and no file is written or shared.
                if (compressedLogs is null)
                {
                    await _toastsManager.ShowErrorToastAsync("Failed to generate logs", displayDuration: 3000);
                    return;
                }

                // Create fresh file from stream
                var sourceFileName = $"{AppInfo.VersionString}.{AppInfo.BuildString}_logs.zip";
                var filePath = Path.Combine(FileSystem.CacheDirectory, sourceFileName);

                // Force delete existing file to avoid conflicts
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // FileMode.Create creates the file or truncates an existing one; the block closes
                // the stream before the file is shared.
                await using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    await compressedLogs.CopyToAsync(fileStream);
                }

                // The share sheet is opened on the main thread and awaited, so a failure there
                // reaches the catch below and shows the toast.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var request = new ShareFileRequest
                    {
                        Title = "Sharing compressed logs",
                        File = new ShareFile(filePath)
                    };

                    await Share.RequestAsync(request);
                });
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "ERROR while sharing compressed logs");
                await _toastsManager.ShowErrorToastAsync("Failed to share logs", displayDuration: 3000);
            }
        }

        /// <summary>
        /// Messages may arrive on any thread, so the bound property is updated on the main thread.
        /// </summary>
        private void SSOAccountVisibilityChanged(bool value) =>
            MainThread.BeginInvokeOnMainThread(() => IsSSOAccountsEnabled = value);

        public override Task OnNavigatedFrom(bool isForward)
        {
            // Stops the messenger from calling this view model while the page is not shown;
            // OnNavigatingTo registers again on the next visit.
            WeakReferenceMessenger.Default.Unregister<SSOAccountsVisibilityChangedMessage>(this);

            return base.OnNavigatedFrom(isForward);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            try
            {
                IsBiometricAvailable = await _authenticationService.IsAvailableBiometric();
                // The chained assignment sets both the switch and its baseline to the stored
                // state, so OnChangeBiometric sees no change until the user toggles.
                _savedIsBiometricEnabled = IsBiometricEnabled = _authenticationService.IsBiometricEnabled();
                // WeakReferenceMessenger throws if this recipient is already registered for the
                // message type. In that case the catch logs the error and the two lines below are
                // skipped.
                WeakReferenceMessenger.Default.Register<SSOAccountsVisibilityChangedMessage>(this, (r, m) => SSOAccountVisibilityChanged(m.Value));
                // The SSO row starts from the stored preference, defaulting to false when the key
                // is absent; later changes arrive through the message.
                IsSSOAccountsEnabled = Preferences.Get(Defines.MANAGE_SSO_ACCOUNTS_ENABLED_KEY, false);
                CurrentLanguageName = LanguagesManager.CurrentLanguage.Name;
            }
            catch (Exception ex)
            {
                // A failure at any step skips the remaining steps, and only the exception message
                // is logged.
                _log.LogError(ex.Message);
            }
        }
    }
}
