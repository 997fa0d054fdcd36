/*
 * Picks the screen that ends a sign-in. EndAsync first checks whether the caller asked to return
 * to the browser, then whether the platform can hand off, and only then tries the hand-off. Both
 * paths where the hand-off is impossible or does not happen end in ShowConfirmationAsync.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace CyneZa.Modules.SSO
{
    // Ends a sign-in flow: either shows the app's main interface, or hands the foreground
    // back to the browser that started the flow.
    internal sealed class SignInEndingRouter
    {
        private readonly INavigationService _navigationService;
        private readonly IBrowserForegroundService _browserForegroundService;
        private readonly ILogger _log;

        public SignInEndingRouter(INavigationService navigationService,
            IBrowserForegroundService browserForegroundService,
            ILogger log)
        {
            _navigationService = navigationService;
            _browserForegroundService = browserForegroundService;
            _log = log;
        }

        public async Task EndAsync(bool returnToBrowser)
        {
            // Without a return request the main interface is the end state and the browser service
            // is not consulted.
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

            // The main interface is set as root before the hand-off attempt, so it is the page
            // left in place when the hand-off succeeds and is replaced only when it fails.
            await _navigationService.SetRootPage<AppShell>();

            if (_browserForegroundService.TryReturnToBrowser())
            {
                _log.LogInformation("Sign-in ending: handed the foreground back to the browser");
                return;
            }

            _log.LogInformation("Sign-in ending: the hand-off was attempted and did not happen; showing the confirmation screen");
            await ShowConfirmationAsync();
        }

        private async Task ShowConfirmationAsync()
        {
            // Both confirmation paths mark the terminal state before the confirmation page becomes
            // root.
            TerminalRootPageState.MarkPresented();
            await _navigationService.SetRootPage<SignInCompletedPage>();
        }
    }
}
