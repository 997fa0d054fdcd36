using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Modules.AppStartup;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;

namespace CyneZa;

public partial class App : Application
{
    readonly IAppStartupHandler _appStartupHandler;
    readonly IAppSessionLifetimeTracker _appSessionLifetimeTracker;
    readonly INavigationService _navigationService;

    public App(IAppStartupHandler appStartupHandler, IAppSessionLifetimeTracker appSessionLifetimeTracker, INavigationService navigationService)
    {
        _appStartupHandler = appStartupHandler;
        _appSessionLifetimeTracker = appSessionLifetimeTracker;
        _navigationService = navigationService;

        InitializeComponent();

        AppLinkingUtil.LinkRequested += AppLinkingUtil_LinkRequested;
        LanguagesManager.LanguageChanged += LanguagesManager_LanguageChanged;
    }

    // The pages take their texts when they are created, so the shell comes up again in the new
    // language, on the Profile tab where the language was chosen.
    async void LanguagesManager_LanguageChanged(LanguageChangedArgs args)
    {
        await _navigationService.SetRootPage<AppShell>();
        await _navigationService.NavigateToTab(TabPages.Settings);
    }

    /// <summary>
    /// The user is registered once a registration flow has set IS_REGISTERED.
    /// </summary>
    public static bool IsUserRegistered() => AppSettings.Get(Defines.IS_REGISTERED, false);

    // The splash page shows until the startup handler sets the first page.
    protected override Window CreateWindow(IActivationState activationState) => new Window(new DefaultPage());

    protected override async void OnStart()
    {
        base.OnStart();
        AppStateContainer.IsOnSleep = false;
        await _appStartupHandler.HandleStartup(false);
    }

    protected override async void OnSleep()
    {
        base.OnSleep();
        AppStateContainer.IsOnSleep = true;
        await _appSessionLifetimeTracker.OnAppGoingToBackgroundAsync();
    }

    protected override async void OnResume()
    {
        base.OnResume();
        AppStateContainer.IsOnSleep = false;
        await _appStartupHandler.HandleStartup(true);
    }

    // The store raises the event on the thread that stored the link. A link that arrives in the
    // background waits for OnResume, and one that arrives while the PIN is asked (or the startup
    // is stopped) waits for the startup to complete; both take it through HandleStartup.
    void AppLinkingUtil_LinkRequested(object sender, string url)
    {
        if (AppStateContainer.IsOnSleep || _appStartupHandler.IsStopped)
            return;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (LoginPage.IsCurrentPage() || !AppLinkingUtil.TryTake(out var link))
                return;

            if (IsUserRegistered())
                await _appStartupHandler.StartWorkflowFromTakenLink(link);
            else
                await _appStartupHandler.HandleDeepLinkForNotRegisteredUser(link);
        });
    }
}
