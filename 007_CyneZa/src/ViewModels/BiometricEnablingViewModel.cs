/*
 * Final setup step, step 5 of 5, offering biometric unlock. Allow checks that biometrics are
 * available and enables them in the encryption service. It then unlocks with biometrics once to
 * confirm; biometrics are made primary only if that unlock returns Unlocked, and are disabled
 * again otherwise. Skip goes to AppShell, and Cancel wipes all data and returns to onboarding. A
 * cancellation source created on navigation and cancelled on leaving or closing ties the unlock
 * prompt to the page's lifetime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyneZa.Interfaces.Services;
using CyneZa.MasterKey;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.ViewModels
{
    public class BiometricEnablingViewModel : ViewModelBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IEncryptionService _encryptionService;
        private readonly IWipeDataService _wipeDataService;
        private readonly INavigationService _navigationService;
        private readonly ILogger<BiometricEnablingViewModel> _log;
        /// <summary>
        /// Created in OnNavigatingTo and cancelled, disposed and set to null when the page is left;
        /// while it is null the unlock uses CancellationToken.None.
        /// </summary>
        private CancellationTokenSource _biometricCts;

        public int CountOfSteps => 5;
        public int CurrentStep => 5;

        public ICommand AllowCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand SkipCommand { get; }

        public BiometricEnablingViewModel(
            IAuthenticationService authenticationService,
            IEncryptionService encryptionService,
            IWipeDataService wipeDataService,
            INavigationService navigationService,
            ILogger<BiometricEnablingViewModel> log)
        {
            _authenticationService = authenticationService;
            _encryptionService = encryptionService;
            _wipeDataService = wipeDataService;
            _navigationService = navigationService;
            _log = log;

            AllowCommand = new Command(BiometricAuthenticate);
            SkipCommand = new Command(async () => await SkipBiometric());
            CancelCommand = new Command(Cancel);
        }

        /// <summary>
        /// The work is posted to the main thread, and exceptions are handled inside the callback. A
        /// cancellation or any error skips SetRootPage, so the page stays open.
        /// </summary>
        private void BiometricAuthenticate()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _log.LogDebug("Start Biometric Authentication");

                    bool isAvailableBiometric = await _authenticationService.IsAvailableBiometric();

                    if (isAvailableBiometric)
                    {
                        HardwareOutcome hardwareOutcome = await _encryptionService
                                  .EnableBiometricAsync();

                        // Only Success goes on to the confirming unlock; any other outcome goes
                        // straight to AppShell without enabling biometrics.
                        if (hardwareOutcome == HardwareOutcome.Success)
                        {
                            UnlockOutcome unlockOutcome;
                            try
                            {
                                unlockOutcome = await _encryptionService
                                    .UnlockWithBiometricAsync(_biometricCts?.Token ?? CancellationToken.None);
                            }
                            catch
                            {
                                // Any exception from the unlock, including cancellation, disables
                                // biometrics before rethrowing, so the service is not left with
                                // biometrics enabled but unconfirmed.
                                await _encryptionService.DisableBiometricAsync();
                                throw;
                            }

                            if (unlockOutcome == UnlockOutcome.Unlocked)
                            {
                                _authenticationService.EnableBiometric();
                                _log.LogDebug("Setting biometric auth as primary");
                            }
                            else
                            {
                                await _encryptionService.DisableBiometricAsync();
                            }
                        }
                    }
                    
                    // This line is reached when biometrics are unavailable, when enabling them
                    // fails, when the unlock is refused, or when it succeeds.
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
            // Any earlier source is cancelled and disposed before it is replaced, so an older
            // prompt cannot outlive a new visit.
            _biometricCts?.Cancel();
            _biometricCts?.Dispose();
            _biometricCts = new CancellationTokenSource();
            return base.OnNavigatingTo(parameter);
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            CancelBiometricAuthentication();
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        public override async Task OnClosing()
        {
            CancelBiometricAuthentication();
            await base.OnClosing();
        }

        /// <summary>
        /// Cancel can throw from registered callbacks; such errors are only logged at debug level,
        /// so leaving the page goes on.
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

        async Task SkipBiometric()
        {
            await _navigationService.SetRootPage<AppShell>();
        }

        /// <summary>
        /// All data is wiped before returning to onboarding.
        /// </summary>
        async void Cancel()
        {
            await _wipeDataService.WipeAllData();
            await _navigationService.SetRootPage<OnboardingPage>();
        }
    }
}
