/*
 * Routes the app to its first page on launch or resume. A registered user is sent to PIN setup
 * while in temporary PIN mode, to the login page when the session tracker says authentication is
 * required, and otherwise through CompleteStartupAsync, which awaits the logged-in background
 * executor, handles any pending app link or root page, and then starts server initialization. An
 * unregistered user either starts registration from a pending link or, when no link applies, has
 * all data wiped and lands on onboarding. Pending links come from AppLinkingUtil and are reset
 * once taken, and errors in HandleStartup are logged and not rethrown.
 */
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.AppStartup;

public class AppStartupHandler : IAppStartupHandler
{
    private readonly IAppSessionLifetimeTracker _appSessionLifetimeTracker;
    private readonly IWipeDataService _wipeDataService;
    private readonly IFlowsDirector _flowsDirector;
    private readonly INavigationService _navigationService;
    private readonly IAppStartupBackgroundTaskExecutor _loggedInBackgroundTaskExecutor;
    private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
    private readonly IToastsManager _toastsManager;
    private readonly ILogger<AppStartupHandler> _logger;

    public AppStartupHandler(
        IAppSessionLifetimeTracker appSessionLifetimeTracker,
        IWipeDataService wipeDataService,
        IFlowsDirector flowsDirector,
        INavigationService navigationService,
        IAppStartupBackgroundTaskExecutor loggedInBackgroundTaskExecutor,
        EncryptionInitializationHelper encryptionInitializationHelper,
        IToastsManager toastsManager,
        ILogger<AppStartupHandler> logger)
    {
        _appSessionLifetimeTracker = appSessionLifetimeTracker;
        _wipeDataService = wipeDataService;
        _flowsDirector = flowsDirector;
        _navigationService = navigationService;
        _loggedInBackgroundTaskExecutor = loggedInBackgroundTaskExecutor;
        _encryptionInitializationHelper = encryptionInitializationHelper;
        _toastsManager = toastsManager;
        _logger = logger;
    }

    /// <summary>
    /// Main startup handling - decides what to do based on app state
    /// </summary>
    public async Task HandleStartup(bool isResume)
    {
        try
        {
            if (App.IsUserRegistered())
            {
                _logger.LogInformation("=== APP STARTUP NORMAL SCENARIO ===");

                // Check for temporary PIN mode
                var isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
                // Checked before the session check, so temporary PIN mode leads to SetPinPage even
                // when the session is still valid, and the tracker is not consulted at all.
                if (isTemporaryPinMode)
                {
                    _logger.LogInformation("User is in temporary PIN mode. Redirecting to PIN setup.");
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["SetPinPage.Toast.Info"], "", false, 5000);
                    await _navigationService.SetRootPage<SetPinPage>();
                    return;
                }

                // Check if authentication is required
                var isAuthenticationRequired = await _appSessionLifetimeTracker.IsAuthenticationRequiredAsync();
                
                _logger.LogInformation($"Is authentication required: {isAuthenticationRequired}, isResume: {isResume}");
                
                if (isAuthenticationRequired)
                {
                    // OpenLoginPage does nothing when the login page is already current, so
                    // repeated resumes do not stack login pages.
                    await OpenLoginPage(isResume);
                }
                else
                {
                    // No authentication required - but ensure encryption is initialized
                    if (!_encryptionInitializationHelper.IsEncryptionInitialized)
                    {
                        // Silent initialization runs only on this path; when it fails, only a
                        // warning is logged and CompleteStartupAsync still runs.
                        var initSuccess = await _encryptionInitializationHelper.TryInitializeEncryptionSilentlyAsync();
                        if (!initSuccess)
                        {
                            _logger.LogWarning("Failed to initialize encryption on app start.");
                            // We continue anyway
                        }
                    }
                    
                    await CompleteStartupAsync(isResume);
                }
            }
            else
            {
                _logger.LogInformation("=== APP STARTUP NOT REGISTERED SCENARIO ===");
                
                // Stays false both when no link is pending and when the registration flow does not
                // apply the link, and in either case data is wiped before onboarding is shown.
                bool handledApplied = false;
                if (AppLinkingUtil.IsAppLinkRequested())
                {
                    string linkUrl = AppLinkingUtil.GetLinkingData();
                    handledApplied = await HandleDeepLinkForNotRegisteredUser(linkUrl);
                }

                if (!handledApplied)
                {
                    await _wipeDataService.WipeAllData();
                    await _navigationService.SetRootPage<OnboardingPage>();
                }
            }
            
            _logger.LogInformation("=== APP STARTUP HANDLING FINISHED ===");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during app startup handling");
        }
    }

    /// <summary>
    /// Complete startup after successful authentication or when no authentication needed
    /// </summary>
    public async Task CompleteStartupAsync(bool isResume)
    {
        // Execute background server initialization tasks
        await _loggedInBackgroundTaskExecutor.ExecuteAsync();

        // Runs after the awaited executor tasks finish and before server initialization is
        // started, so link handling or the root page change never waits for that initialization.
        await HandleDeepLink(isResume);

        // Start server initialization in background
        _loggedInBackgroundTaskExecutor.StartBackgroundServerInitialization();
    }

    public async Task<bool> HandleDeepLinkForNotRegisteredUser(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        _logger.LogInformation($"Handling deep link for not registered user (e.g. late IOSUrlScannedMessage): {url}");

        // Sent before the registration flow is tried, so listeners learn of the link even when the
        // flow does not apply it.
        WeakReferenceMessenger.Default.Send(new AppOpenedWithLinkMessage());

        var applied = await _flowsDirector.TryStartRegistrationWorkflowFromLink(url);
        // The pending link is reset whether or not the flow applied it; a false result makes
        // HandleStartup wipe data and show onboarding.
        AppLinkingUtil.Reset();

        return applied;
    }

    public async Task HandleDeepLink(bool isResume)
    {
        // Check if app is being opened with link and if so go directly to onboarding
        if (AppLinkingUtil.IsAppLinkRequested())
        {
            var url = AppLinkingUtil.GetLinkingData();
            _logger.LogInformation($"App opened with link: {url}, isResume: {isResume}");
            // Reset before the workflow starts, unlike the unregistered path, so the link is
            // cleared even if StartWorkflowFromLink throws.
            AppLinkingUtil.Reset();

            WeakReferenceMessenger.Default.Send(new AppOpenedWithLinkMessage());

            await _flowsDirector.StartWorkflowFromLink(url).ConfigureAwait(false);
        }
        else
        {
            _logger.LogInformation($"No app link requested, isResume: {isResume}.");

            // IOS known issue: when app opened on some action on lock screen and then bring it back
            if (AppWindow.TryGet(out var window, nameof(HandleDeepLink))
                && window.Page?.Navigation is not null)
            {
                var navigation = window.Page.Navigation;

                if (isResume)
                {
                    // Re-enables the scanner that OpenLoginPage disables before showing the login
                    // page.
                    QrScannerPageHelper.TryEnableScanner();

                    // Pops only the top modal page, which is where OpenLoginPage puts the login
                    // page on resume; the pop is marshalled to the main thread.
                    if (navigation.ModalStack.Count > 0)
                        await MainThread.InvokeOnMainThreadAsync(navigation.PopModalAsync);

                    // On resume the root is reset to AppShell only when TerminalRootPageState
                    // reports its page as presented.
                    if (TerminalRootPageState.ConsumeIfPresented())
                        await _navigationService.SetRootPage<AppShell>();
                }
                else
                {
                    // On a cold start the state is cleared, and an UpdateRequiredPage on top of
                    // the stack is kept in place rather than replaced by AppShell.
                    TerminalRootPageState.Clear();

                    if (navigation.NavigationStack.LastOrDefault() is UpdateRequiredPage)
                        return;

                    await _navigationService.SetRootPage<AppShell>();
                }
            }
        }
    }

    private async Task OpenLoginPage(bool isResume)
    {
        if (!LoginPage.IsCurrentPage())
        {
            QrScannerPageHelper.TryDisableScanner();

            var parameters = new LoginPageParams() { IsResume = isResume };
            
            // On resume the login page is pushed modally over the existing pages; on a cold start
            // it replaces the root page instead.
            if (isResume)
            {
                await _navigationService.NavigateToPage<LoginPage>(parameters, useModalNavigation: true, animated: true);
            }
            else
            {
                await _navigationService.SetRootPage<LoginPage>(parameters);
            }
        }
    }
}
