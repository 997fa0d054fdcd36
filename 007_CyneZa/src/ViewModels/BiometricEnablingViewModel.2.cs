/*
 * Drives the last onboarding step, which offers to turn on biometric sign-in. Allow checks
 * availability and runs a biometric prompt tied to a cancellation source that is renewed each time
 * the page appears and cancelled when the page is left or closed. A success enables biometrics,
 * and the app then moves to the main shell. Skip goes to the shell directly, while Cancel wipes
 * all data and returns to onboarding.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Windows.Input;

namespace CyneZa.ViewModels
{
    public class BiometricEnablingViewModel : ViewModelBase
    {
        readonly IAuthenticationService _authenticationService;
        readonly IWipeDataService _wipeDataService;
        private readonly INavigationService _navigationService;

        readonly ILogger<BiometricEnablingViewModel> _log;
        private CancellationTokenSource _biometricCts;

        /// <summary>
        /// Step 5 of 5 for the progress display.
        /// </summary>
        public int CountOfSteps => 5;

        public int CurrentStep => 5;

        public ICommand AllowCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand SkipCommand { get; }

        public BiometricEnablingViewModel(IAuthenticationService authenticationService,
                                          IWipeDataService wipeDataService,
                                          INavigationService navigationService,
                                          ILogger<BiometricEnablingViewModel> log)
        {
            _authenticationService = authenticationService;
            _wipeDataService = wipeDataService;
            _navigationService = navigationService;
            _log = log;
            AllowCommand = new Command(BiometricAuthenticate);
            SkipCommand = new Command(async () => await SkipBiometric());
            CancelCommand = new Command(Cancel);
        }

        private void BiometricAuthenticate()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _log.LogDebug("Start Biometric Authentication");

                    var available = await _authenticationService.IsAvailableBiometric();
                    if (available)
                    {
                        // Without a live source, for example after the page was left, the default
                        // token is used and the prompt cannot be cancelled from here.
                        var authenticate = await _authenticationService.AuthenticateBiometric(_biometricCts?.Token ?? default)
                                                                        .ConfigureAwait(false);
                        if (authenticate)
                        {
                            _authenticationService.EnableBiometric();
                            _log.LogDebug("Setting biometric auth as primary");
                        }
                    }

                    // Reached whether or not biometrics were available or accepted; only an
                    // exception, including cancellation, skips this navigation.
                    await _navigationService.SetRootPage<AppShell>();
                }
                catch (OperationCanceledException)
                {
                    _log.LogDebug("Biometric Authentication was canceled (e.g. page closed)");
                }
                catch (Exception ex)
                {
                    _log.LogError(ex.Message);
                }
                finally
                {
                    _log.LogDebug("Biometric Authentication is finished");
                }
            });
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Ensure a fresh CTS each time the page appears
            _biometricCts?.Cancel();
            // Any earlier prompt is cancelled before its source is disposed and replaced.
            _biometricCts?.Dispose();
            _biometricCts = new CancellationTokenSource();

            return base.OnNavigatingTo(parameter);
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            CancelBiometricAuthentication();

            return base.OnNavigatedFrom(isForwardNavigation);
        }

        public async override Task OnClosing()
        {
            CancelBiometricAuthentication();
            await base.OnClosing();
        }

        /// <summary>
        /// Nulls the field after disposing so later Allow presses and repeated calls do not touch a
        /// disposed source; errors here are only logged.
        /// </summary>
        private void CancelBiometricAuthentication()
        {
            try
            {
                _biometricCts?.Cancel();
                _biometricCts?.Dispose();
                _biometricCts = null;
            }
            catch (Exception ex)
            {
                _log?.LogDebug(ex, "Error canceling biometric authentication");
            }
        }

        /// <summary>
        /// Leaves biometrics off and goes straight to the main shell.
        /// </summary>
        private async Task SkipBiometric()
        {
            await _navigationService.SetRootPage<AppShell>();
        }

        /// <summary>
        /// Wipes all stored data before setting the onboarding page as root.
        /// </summary>
        private async void Cancel()
        {
            await _wipeDataService.WipeAllData();
            await _navigationService.SetRootPage<OnboardingPage>();
        }
    }
}
