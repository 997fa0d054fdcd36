using CyneZa.Interfaces.Services;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace CyneZa.Modules.SSO; 

/// <summary>
/// Decides what is on screen after a sign-in link has been handled: the main
/// interface, the return-to-browser confirmation screen, or the foreground being
/// handed back to the browser.
/// </summary>
internal sealed class SignInEndingRouter
{
    private readonly INavigationService _navigationService;
    private readonly IBrowserForegroundService _browserForegroundService;
    private readonly ILogger _log;

    public SignInEndingRouter(
        INavigationService navigationService,
        IBrowserForegroundService browserForegroundService,
        ILogger log)
    {
        _navigationService = navigationService;
        _browserForegroundService = browserForegroundService;
        _log = log;
    }

    /// <summary>
    /// Resolves what is on screen after a sign-in link has been handled, from whether
    /// the link asked to return to the browser and whether the platform can hand off.
    /// </summary>
    public async Task EndAsync(bool returnToBrowser)
    {
        if (!returnToBrowser)
        {
            _log.LogInformation("Sign-in ending: the link did not ask to return to the browser, showing the main interface");
            await _navigationService.SetRootPage<AppShell>();
            return;
        }

        if (!_browserForegroundService.CanReturnToBrowser)
        {
            _log.LogInformation("Sign-in ending: asked to return to the browser, but the platform cannot hand off; showing the confirmation screen");
            await ShowConfirmationAsync();
            return;
        }

        // Replace the root before handing the foreground back.
        await _navigationService.SetRootPage<AppShell>();

        if (_browserForegroundService.TryReturnToBrowser())
        {
            _log.LogInformation("Sign-in ending: handed the foreground back to the browser");
            return;
        }

        _log.LogInformation("Sign-in ending: the hand-off was attempted and did not happen; showing the confirmation screen");
        await ShowConfirmationAsync();
    }

    /// <summary>
    /// Marks the confirmation screen as presented and sets it as the root page.
    /// </summary>
    private async Task ShowConfirmationAsync()
    {
        TerminalRootPageState.MarkPresented();
        await _navigationService.SetRootPage<SignInCompletedPage>();
    }
}
