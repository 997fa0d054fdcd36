/*
 * Handles the second entry of a first-time PIN: the first entry arrives as the navigation
 * parameter, and the confirm command compares the two. On a match, the master key is wrapped under
 * the PIN through the encryption service. The app then moves on to biometric setup, the app shell
 * or the registration scanner, and this page is closed. Cancelling wipes all data and restarts at
 * onboarding. Biometric availability is read on navigation; it sets the step count shown and picks
 * the next page.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Pages.ScannerPages;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace CyneZa.ViewModels.PinViewModels
{
    public class ConfirmPinViewModel : ViewModelBase
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IWipeDataService _wipeDataService;
        private readonly IEncryptionService _encryptionService;
        private readonly IToastsManager _toastsManager;
        private readonly IPopUpsManager _popUpsManager;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<ConfirmPinViewModel> _log;

        /// <summary>
        /// PIN from the previous entry step, set in OnNavigatingTo; it is null if the parameter was
        /// not a string.
        /// </summary>
        private string _pinToRepeat;
        /// <summary>
        /// Read once per navigation here; it selects the biometric page after setup.
        /// </summary>
        private bool _isBiometricAvailable;

        private int _countOfSteps = 4;
        private string _pin = "";

        public string Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        public int CountOfSteps 
        {
            get => _countOfSteps;
            set => SetProperty(ref _countOfSteps, value);
        }

        /// <summary>
        /// Fixed at 4 while CountOfSteps is 4 or 5, so with biometrics this page shows step 4 of 5.
        /// </summary>
        public int CurrentStep => 4;

        public ICommand CancelCommand { get;}
        public ICommand ConfirmCommand { get; }

        public ConfirmPinViewModel(
            IAuthenticationService authenticationService,
            IWipeDataService wipeDataService,
            IEncryptionService encryptionService,
            IToastsManager toastsManager,
            IPopUpsManager popUpsManager,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<ConfirmPinViewModel> log)
        {
            _authenticationService = authenticationService;
            _wipeDataService = wipeDataService;
            _encryptionService = encryptionService;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            // Cancel discards everything set up so far: all app data is wiped and onboarding
            // becomes the root page.
            CancelCommand = new Command(Close);
            ConfirmCommand = new Command(Confirmed);
        }

        private void Confirmed()
        {
            // Read on the calling thread before the background comparison. Unlike the PIN change
            // flow, Pin is not cleared here.
            string pin = Pin;

            Task.Run(async () =>
            {
                try
                {
                    #region Correct
                    string pinToRepeat = _pinToRepeat;

                    if (pinToRepeat == pin)
                    {
                        _log.LogInformation("The entered PIN matchеs");

                        // Read before the key is wrapped; it helps pick the next page and is
                        // removed only after a successful wrap.
                        bool isTemporaryPinMode = AppSettings.Get<bool>(Defines.IS_TEMPORARY_PIN_MODE, false);

                        try
                        {
                            await _popUpsManager.ShowLoadingPopup();
                            _log.LogInformation("Wrapping the master key under the first PIN, temporary PIN mode: {Mode}", isTemporaryPinMode);
                            var outcome = await _encryptionService.SetFirstPinAsync(pin);
                            // On failure the temporary-mode setting is kept, popups close and the
                            // user stays on this page.
                            if (outcome != MasterKey.HardwareOutcome.Success)
                            {
                                _toastsManager.ShowErrorToast(
                                    LocalizedResources.Instance["Toast.Error.FailedEncryptionInitialization"],
                                    "", false, 3000);
                                _log.LogError("Wrapping the master key under the first PIN failed: {Outcome}", outcome);
                                await _popUpsManager.CloseAllPopups();
                                return;
                            }

                            if (isTemporaryPinMode)
                            {
                                AppSettings.Remove(Defines.IS_TEMPORARY_PIN_MODE);
                            }

                            _log.LogInformation("Encryption is initialized");

                            // Example: with biometrics available, the biometric page opens
                            // whatever the mode. Without biometrics, temporary mode sets AppShell
                            // as root, and otherwise the registration scanner opens.
                            if (_isBiometricAvailable)
                            {
                                _log.LogInformation("Navigating to biometric setting page");
                                await _popUpsManager.CloseAllPopups();
                                await _navigationService.NavigateToPage<BiometricEnablingPage>(null, false, false);
                            }
                            else if (isTemporaryPinMode)
                            {
                                _log.LogInformation("Navigating to AppShell after PIN setup");
                                await _popUpsManager.CloseAllPopups();
                                await _navigationService.SetRootPage<AppShell>();
                            }
                            else
                            {
                                _log.LogInformation("Navigating to registration scanner page");
                                await _popUpsManager.CloseAllPopups();
                                await _navigationService.NavigateToPage<RegistrationScannerPage>(null, false, false);
                            }

                            // This page is closed only after the next page has been opened.
                            await _navigationService.Close<ConfirmPinPage>(true);

                            // An extra popup close runs only on the biometric path outside
                            // temporary mode.
                            if (_isBiometricAvailable && !isTemporaryPinMode)
                            {
                                await _popUpsManager.CloseAllPopups();
                            }
                        }
                        catch
                        {
                            // Any exception during setup closes popups first and is then rethrown
                            // to the outer handler.
                            await _popUpsManager.CloseAllPopups();
                            throw;
                        }

                        // Runs after every successful setup, whichever of the three navigation
                        // paths was taken.
                        _authenticationService.DisableBiometric();

                        _log.LogInformation("Finished pin setup successfully");
                    }
                    else
                    {
                        // A mismatch shows a toast and leaves Pin and the stored first entry
                        // unchanged for another try.
                        _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.WrongPin"], "", false, 3000);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the full exception goes to diagnostics, and the
                    // message is also shown to the user.
                    _log.LogError(ex.Message);
                    _diagnosticService.TrackError(ex);
                    _toastsManager.ShowErrorToast(ex.Message, "", false, 3000);
                }
            });
        }

        /// <summary>
        /// The wipe finishes before navigation to onboarding. Being async void, this method cannot
        /// be awaited by the command.
        /// </summary>
        private async void Close()
        {
            await _wipeDataService.WipeAllData();
            await _navigationService.SetRootPage<OnboardingPage>();
        }

        #region ELM
        /// <summary>
        /// Stores the first PIN and checks biometrics; CountOfSteps becomes 5 with biometrics and 4
        /// without.
        /// </summary>
        public override async Task OnNavigatingTo(object parameter)
        {
            _pinToRepeat = parameter as string;
            _isBiometricAvailable = await _authenticationService.IsAvailableBiometric();
            CountOfSteps = _isBiometricAvailable ? 5 : 4;
        }

        #endregion ELM
    }
}
