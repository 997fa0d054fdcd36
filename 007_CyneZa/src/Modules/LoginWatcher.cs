/*
 * Decides whether to send the user to the login page or resume a link-started workflow, based on a
 * flag cached from the session lifetime tracker. StopAsync stores the tracker's
 * authentication-required answer in _needToLogin. CheckAndNavigateToLoginAsync later reads that
 * flag and does one of three things: navigates to LoginPage, forwards link parameters to an
 * already open LoginPage, or starts the linked workflow directly. It then resets the flag unless
 * navigation threw. Page work runs on the main thread, after any visible QR scanner has been
 * turned off.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyneZa.Controls;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.AppStartup;
using CyneZa.Pages.PinPages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;
using CyneZa.ViewModels;
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Modules
{
    class LoginWatcher
    {
        readonly IFlowsDirector _flowsDirector;
        readonly INavigationService _navigationService;
        readonly IAppSessionLifetimeTracker _appSessionLifetimeTracker;
        readonly ILogger _logger;

        /// <summary>
        /// Stays false until StopAsync runs. It is cleared by CheckAndNavigateToLoginAsync (except
        /// after a navigation exception) and by ClearSession.
        /// </summary>
        bool _needToLogin;


        public LoginWatcher(IFlowsDirector flowsDirector, INavigationService navigationService, IAppSessionLifetimeTracker appSessionLifetimeTracker, ILogger logger)
        {
            _flowsDirector = flowsDirector;
            _navigationService = navigationService;
            _appSessionLifetimeTracker = appSessionLifetimeTracker;
            _logger = logger;
        }


        /// <summary>
        /// Only notifies the tracker; it does not read or change _needToLogin.
        /// </summary>
        public async Task StartAsync()
        {
            await _appSessionLifetimeTracker.OnAppGoingToBackgroundAsync();
        }

        public async Task StopAsync()
        {
            // The result is cached so that CheckAndNavigateToLoginAsync can decide later without
            // asking the tracker again.
            _needToLogin = await _appSessionLifetimeTracker.IsAuthenticationRequiredAsync();
        }

        /// <summary>
        /// Returns true only when this call itself pushed LoginPage or made it the root.
        /// isAppResume selects a navigation push over replacing the root page.
        /// </summary>
        internal async Task<bool> CheckAndNavigateToLoginAsync(LoginPageParams loginPageParams, bool isAppResume, CancellationToken ct)
        {
            // Both pages are captured before the main-thread hop, so every check below uses the
            // pages as they were when the method was called.
            var currentPage = AppWindow.CurrentPage;
            var currentModalPage = AppWindow.CurrentModalPage;
            // These locals are written inside the lambda. Because the lambda is awaited, their
            // final values are visible after it returns.
            bool wasLoginPageOpened = false;
            bool loginNavigationFailed = false;

            if (_needToLogin)
            {
                _logger.LogInformation($"Authentication required, need to show login page (isModal: {isAppResume})");
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        TryDisableScanner();

                        if (App.IsUserRegistered())
                        {
                            if (currentPage is not LoginPage && currentModalPage is not LoginPage)
                            {
                                // If ct is cancelled after this short delay, nothing is navigated
                                // and the method returns false. The flag is still cleared, since
                                // no exception occurred.
                                await Task.Delay(10);
                                if (!ct.IsCancellationRequested)
                                {
                                    if (isAppResume)
                                    {
                                        await _navigationService.NavigateToPage<LoginPage>(loginPageParams, true, true);
                                    }
                                    else
                                    {
                                        await _navigationService.SetRootPage<LoginPage>(loginPageParams);
                                    }

                                    wasLoginPageOpened = true;
                                }
                            }
                            else
                            {
                                // Запуск workflow через ссылку уже после запуска приложения, когда уже есть одна из стр входа (Login или Pin) в стеке.
                                // Если приложение запускается с ссылкой, то стр входа в стеке нет, для этого сценария отдельный блок кода ниже
                                if (loginPageParams.IsOpenedWithLink)
                                {
                                    // The modal LoginPage is checked first, so if both pages are
                                    // LoginPage, only the modal one's view model receives the
                                    // parameters.
                                    if (currentModalPage is LoginPage)
                                    {
                                        ((currentModalPage as LoginPage).BindingContext as ViewModelBase)?.OnNavigatingTo(loginPageParams);
                                    }
                                    else if (currentPage is LoginPage)
                                    {
                                        ((currentPage as LoginPage).BindingContext as ViewModelBase)?.OnNavigatingTo(loginPageParams);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For an unregistered user no login page is shown. The scanner that
                            // TryDisableScanner just turned off is turned back on if the current
                            // page is the registration scanner.
                            if (currentPage is RegistrationScannerPage)
                            {
                                (currentPage as RegistrationScannerPage)?.TurnOnScanner();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to show login page");
                        // Leaving this true keeps _needToLogin set, so the next call tries the
                        // login navigation again.
                        loginNavigationFailed = true;
                    }
                });
                _logger.LogInformation($"Login page was opened: {wasLoginPageOpened}");
            }
            else if (loginPageParams.IsOpenedWithLink)
            {
                // Login page is not required, just start processing the link.
                _logger.LogInformation($"Authentication not required, resuming workflow from link");

                // Same hand-off as inside the main-thread block, but here it runs on the calling
                // thread without a hop.
                if (currentModalPage is LoginPage)
                {
                    ((currentModalPage as LoginPage).BindingContext as ViewModelBase)?.OnNavigatingTo(loginPageParams);
                }
                else if (currentPage is LoginPage)
                {
                    ((currentPage as LoginPage).BindingContext as ViewModelBase)?.OnNavigatingTo(loginPageParams);
                }
                else
                {
                    _logger.LogInformation($"Resuming workflow from link directly, LoginPage is not opened now");
                    // With no LoginPage to pass the parameters to, the linked workflow is started
                    // straight away.
                    await _flowsDirector.StartWorkflowFromLink(loginPageParams.ScannedLink);
                }
            }

            // Example: if the flag is true and the user is not registered, nothing is navigated,
            // yet the flag is still cleared here and the method returns false.
            if (!loginNavigationFailed)
                _needToLogin = false;
            return wasLoginPageOpened;
        }

        public void ClearSession()
        {
            _appSessionLifetimeTracker.ClearSession();
            // Clearing the flag makes a following check skip the login page until StopAsync sets
            // it again.
            _needToLogin = false;
        }

        /// <summary>
        /// Tries to turn off QR scanner (if necessary)
        /// </summary>
        private void TryDisableScanner()
        {
            // With no root page or navigation object, no scanner is turned off.
            var navigationStack = AppWindow.RootPage?.Navigation?.NavigationStack;
            if (navigationStack is null)
                return;

            // An empty stack gives null here. That matches neither branch below, so nothing
            // happens.
            var page = navigationStack.LastOrDefault();

            // from Navigation Stack
            if (page is BaseScannerPage scanPage)
            {
                // A scanner page on top of the stack takes precedence. The shell's current page is
                // checked only when the stack holds just one page.
                scanPage.TurnOffScanner();
                return;
            }
            else if (navigationStack.Count == 1
                    && AppWindow.RootPage is AppShell shell
                    && shell.CurrentPage is BaseScannerPage scannerPage)
            {
                // from shell
                scannerPage.TurnOffScanner();
                return;
            }
        }
    }
}
