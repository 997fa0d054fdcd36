using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.MasterKey;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.AppStartup
{
    /// <summary>
    /// Chooses the first page on each start and resume. A start that cannot read the settings store
    /// stops, and the next call runs it again.
    /// </summary>
    public class AppStartupHandler : IAppStartupHandler
    {
        private readonly IAppSessionLifetimeTracker _appSessionLifetimeTracker;
        private readonly IWipeDataService _wipeDataService;
        private readonly IFlowsDirector _flowsDirector;
        private readonly INavigationService _navigationService;
        private readonly IAppStartupBackgroundTaskExecutor _loggedInBackgroundTaskExecutor;
        private readonly IEncryptionService _encryptionService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IToastsManager _toastsManager;
        private readonly ILogger<AppStartupHandler> _logger;

        /// <summary>
        /// Set only after PrepareStorage succeeds, so every call retries the store until it opens
        /// once.
        /// </summary>
        private bool _storagePrepared;
        private int _linkFlowsStarted;
        /// <summary>
        /// Set once per handler, before the migration is awaited.
        /// </summary>
        private bool _migratedAtStart;

        public AppStartupHandler(IAppSessionLifetimeTracker appSessionLifetimeTracker,
                                 IWipeDataService wipeDataService,
                                 IFlowsDirector flowsDirector,
                                 INavigationService navigationService,
                                 IAppStartupBackgroundTaskExecutor loggedInBackgroundTaskExecutor,
                                 IEncryptionService encryptionService,
                                 IAuthenticationService authenticationService,
                                 IToastsManager toastsManager,
                                 ILogger<AppStartupHandler> logger)
        {
            _appSessionLifetimeTracker = appSessionLifetimeTracker;
            _wipeDataService = wipeDataService;
            _flowsDirector = flowsDirector;
            _navigationService = navigationService;
            _loggedInBackgroundTaskExecutor = loggedInBackgroundTaskExecutor;
            _encryptionService = encryptionService;
            _authenticationService = authenticationService;
            _toastsManager = toastsManager;
            _logger = logger;
        }

        /// <summary>
        /// the settings store could not be read, the start waits for a resume to try it again
        /// </summary>
        public bool IsStopped { get; private set; }

        /// <summary>
        /// The main logic for managing application startup and handling its lifecycle
        /// </summary>
        /// <param name="isResume">the app is resumed rather than started</param>
        public async Task HandleStartup(bool isResume)
        {
            try
            {
                // the settings store can be unreadable for a moment,
                // the startup is retried on a later resume then
                if (!_storagePrepared)
                {
                    // Nothing else runs while the store is unreadable. IsStopped stays true and
                    // _storagePrepared stays false for the next call.
                    if (!PrepareStorage())
                    {
                        IsStopped = true;
                        return;
                    }

                    _storagePrepared = true;
                    LanguagesManager.Initialize();

                    if (IsStopped)
                    {
                        // the store is readable now, the stopped launch is run
                        // as a fresh start
                        _logger.LogInformation("The settings store can be read now, running the stopped startup");

                        IsStopped = false;
                        // Treated as a cold start, so OpenLoginPage sets the root instead of
                        // pushing, and HandleDeepLink takes its cold-start branch.
                        isResume = false;
                    }
                }

                if (App.IsUserRegistered())
                {
                    _logger.LogInformation($"=== APP STARTUP NORMAL SCENARIO ===");

                    var incorrectCount = await _authenticationService.GetCounterForIncorrectPinEntries();

                    // Ten or more recorded wrong PINs. The keys go before the data wipe; if either
                    // throws, the catch below only logs and no page is set.
                    if (incorrectCount >= 10)
                    {
                        // the wrong-PIN limit was reached without the wipe completing
                        _logger.LogWarning("Wrong-PIN counter at the limit on startup, completing the wipe");

                        _encryptionService.DestroyKeys();
                        await _wipeDataService.WipeAllData();

                        await _navigationService.SetRootPage<OnboardingPage>();
                        return;
                    }

                    bool isTemporaryPinMode = AppSettings.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
                    if (isTemporaryPinMode)
                    {
                        _logger.LogInformation("User is in temporary PIN mode. Redirecting to PIN setup.");

                        // the PIN pages decrypt the keys with the session key
                        await MigrateOnceAsync(temporaryPinMode: true, keepKeyInMemory: true);

                        // without a key in memory the registration hold is opened
                        if (!_encryptionService.IsInitialized)
                        {
                            var hold = await _encryptionService.UnwrapRegistrationHoldAsync();
                            if (hold != UnlockOutcome.Unlocked)
                            {
                                _logger.LogError("The registration hold did not open: {Outcome}", hold);
                            }
                        }

                        _toastsManager.ShowErrorToast(LocalizedResources.Instance["SetPinPage.Toast.Info"], "", false, 5000);

                        await _navigationService.SetRootPage<SetPinPage>();
                        return;
                    }

                    // Read before the migration, because it decides whether the migration keeps
                    // the key in memory.
                    var isAuthenticationRequired = await _appSessionLifetimeTracker.IsAuthenticationRequiredAsync();
                    _logger.LogInformation($"Is authentication required: {isAuthenticationRequired}, isResume: {isResume}");

                    // A no-op after the first call to MigrateOnceAsync on this handler, whatever
                    // the arguments.
                    await MigrateOnceAsync(temporaryPinMode: false, keepKeyInMemory: !isAuthenticationRequired);

                    // without a master key in memory the user has to authenticate
                    if (!isAuthenticationRequired && !_encryptionService.IsInitialized)
                    {
                        // Only the local flag changes here, so the login page opens instead of
                        // completing the startup.
                        _appSessionLifetimeTracker.DemandAuthentication("no master key in memory");
                        isAuthenticationRequired = true;
                    }

                    if (isAuthenticationRequired)
                    {
                        await OpenLoginPage(isResume);
                    }
                    else
                    {
                        await CompleteStartupAsync(isResume);
                    }
                }
                else
                {
                    _logger.LogInformation($"=== APP STARTUP NOT REGISTERED SCENARIO ===");
                    bool openedWithLink = false;

                    // TryTake removes the pending link, so a link is handled at most once. One
                    // that starts no registration is dropped.
                    if (AppLinkingUtil.TryTake(out var url))
                    {
                        openedWithLink = await HandleDeepLinkForNotRegisteredUser(url);
                    }

                    // Onboarding is also shown for an empty link or a link the flows director
                    // turned down.
                    if (!openedWithLink)
                    {
                        var linkFlowsStarted = _linkFlowsStarted;
                        await _wipeDataService.WipeAllData();
                        // A registration link opened during the wipe keeps its page.
                        if (linkFlowsStarted == _linkFlowsStarted)
                            await _navigationService.SetRootPage<OnboardingPage>();
                    }
                }

                _logger.LogInformation($"=== APP STARTUP HANDLING FINISHED ===");
            }
            catch (Exception ex)
            {
                // Every startup error is swallowed here. IsStopped keeps its value and the caller
                // sees a completed task.
                _logger.LogError(ex, "Error during app startup handling");
            }
        }

        /// <summary>
        /// Opens the settings store and tidies up the stores of earlier versions.
        /// Returns false if the store cannot be read yet.
        /// </summary>
        private bool PrepareStorage()
        {
            if (!AppSettings.Store.TryOpen(out var error))
            {
                _logger.LogWarning(error, "The settings store exists but cannot be read, startup stops until it can");
                return false;
            }

            // a legacy store leftover could not be removed, retried at the next start
            if (AppSettings.Store is Settings.FileAppSettings legacyOpened
                && legacyOpened.LegacyRemovalError is Exception removalError)
            {
                _logger.LogWarning(removalError, "The settings of earlier versions were not removed from NSUserDefaults, retried at the next start");
            }

#if IOS
            // Each cleanup step has its own try, so one failing step neither skips the others nor
            // stops the start. PrepareStorage returns true once the store opens.
            try
            {
                Platforms.iOS.Storage.IosDataDirectory.ExcludeLegacyStores();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "The legacy file stores could not be excluded from backups, retried at the next start");
            }

            // after the open above, so a locked or missing store never parks
            // the keys in the old Keychain service
            try
            {
                Platforms.iOS.Storage.IosKeychainConversion.Run(_logger);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "The Keychain conversion failed, retried at the next start");
            }
#endif

            return true;
        }

        /// <summary>
        /// the migration runs once, at the first startup check that needs it
        /// </summary>
        private async Task MigrateOnceAsync(bool temporaryPinMode, bool keepKeyInMemory)
        {
            if (_migratedAtStart)
            {
                return;
            }

            // Set before the await, so a second call during the migration, or after it threw,
            // never runs it again on this handler. An exception reaches the caller.
            _migratedAtStart = true;
            await _encryptionService.MigrateAtStartAsync(temporaryPinMode, keepKeyInMemory);
        }
        /// <summary>
        /// Order matters: the toast, the logged-in tasks, then the pending link, and the background
        /// server initialization last.
        /// </summary>
        public async Task CompleteStartupAsync(bool isResume)
        {
            TellOnceThatMigrationTurnedBiometricOff();
            await _loggedInBackgroundTaskExecutor.ExecuteAsync();
            await HandleDeepLink(isResume);
            _loggedInBackgroundTaskExecutor.StartBackgroundServerInitialization();
        }

        /// <summary>
        /// Tells the user once that the migration turned biometric unlock off
        /// </summary>
        private void TellOnceThatMigrationTurnedBiometricOff()
        {
            // The flag is removed after the first read, so the toast shows at most once.
            if (!AppSettings.Get(Defines.BIOMETRIC_TURNED_OFF_AT_MIGRATION, false))
            {
                return;
            }

            AppSettings.Remove(Defines.BIOMETRIC_TURNED_OFF_AT_MIGRATION);
            _toastsManager.ShowInfoToast(LocalizedResources.Instance["MasterKey.Info.BiometricOffAfterUpdate"], 7000);
        }

        /// <summary>
        /// In case the user is not authenticated, but opened the app after the deep link tap, we should not require authentication.
        /// We just handle the deep link and go on with the registration
        /// </summary>
        /// <param name="url">the link the app was opened with, by the caller</param>
        public async Task<bool> HandleDeepLinkForNotRegisteredUser(string url)
        {
            // False makes the caller show onboarding.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            _logger.LogInformation("Handling deep link for not registered user: " + url);
            _linkFlowsStarted++;
            // The message goes out before the registration workflow starts.
            WeakReferenceMessenger.Default.Send(new AppOpenedWithLinkMessage());
            var handleLinkResult = await _flowsDirector.TryStartRegistrationWorkflowFromLink(url);
            return handleLinkResult;
        }

        public async Task StartWorkflowFromTakenLink(string url)
        {
            WeakReferenceMessenger.Default.Send(new AppOpenedWithLinkMessage());
            // With ConfigureAwait(false) the rest of this method may run off the main thread.
            await _flowsDirector.StartWorkflowFromLink(url).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts the workflow of a pending app link; without one, returns
        /// the user to the app
        /// </summary>
        public async Task HandleDeepLink(bool isResume)
        {
            if (AppLinkingUtil.TryTake(out var url))
            {
                _logger.LogInformation($"App opened with link: {url}, isResume: {isResume}");
                await StartWorkflowFromTakenLink(url).ConfigureAwait(false);
            }
            else
            {
                _logger.LogInformation($"No app link requested, isResume: {isResume}.");

                // Without a window, or without a page on it, nothing is navigated.
                if (AppWindow.TryGet(out var window, "HandleDeepLink"))
                {
                    var navigation = window.Page?.Navigation;
                    if (navigation != null)
                    {
                        if (isResume)
                        {
                            // Turned back on after OpenLoginPage turned it off.
                            QrScannerPageHelper.TryEnableScanner();

                            // resuming a session, the modal pages used to pass the authorization challenge go
                            if (navigation.ModalStack.Count > 0)
                            {
                                // Only the topmost modal page is popped.
                                await MainThread.InvokeOnMainThreadAsync<Page>(navigation.PopModalAsync);
                            }

                            // On a resume the shell replaces the root only when this returns true.
                            // A cold start clears the state instead.
                            if (TerminalRootPageState.ConsumeIfPresented())
                            {
                                await _navigationService.SetRootPage<AppShell>();
                            }
                        }
                        else
                        {
                            TerminalRootPageState.Clear();

                            // An UpdateRequiredPage on top of the stack stays as the root on a
                            // cold start.
                            var restartAdoption = navigation.NavigationStack
                                .LastOrDefault() as UpdateRequiredPage;
                            if (restartAdoption == null)
                            {
                                // a cold start, back to the app
                                await _navigationService.SetRootPage<AppShell>();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the login page unless it is already the current page
        /// </summary>
        private async Task OpenLoginPage(bool isResume)
        {
            // Keeps a second login page from being opened over the current one.
            if (!LoginPage.IsCurrentPage())
            {
                QrScannerPageHelper.TryDisableScanner();

                var pageParams = new LoginPageParams
                {
                    IsResume = isResume
                };

                // A resume pushes the login page modally with animation. A cold start replaces the
                // root directly.
                if (isResume)
                {
                    await _navigationService.NavigateToPage<LoginPage>(pageParams, animated: true, isModal: true);
                }
                else
                {
                    await _navigationService.SetRootPage<LoginPage>(pageParams);
                }
            }
        }
    }
}
