/*
 * Runs a three-step PIN change: verify the current PIN, enter a new one, then repeat it.
 * ConfirmCommand invokes whatever the confirmed delegate points to, and each step reassigns it,
 * moving from ConfirmOldPin to CreateNewPin to ConfirmNewPin. ShowSetPinStep and the back button
 * can return the flow to the middle step. The bound Pin text is read and cleared as steps advance.
 * The verified old PIN and the chosen new PIN are kept in private fields until Close clears them.
 * Unlocking, changing the PIN and the wrong-entry counter all go through the injected encryption
 * and authentication services.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace CyneZa.ViewModels.PinViewModels
{
    public class ChangePinViewModel : ViewModelBase
    {
        /// <summary>
        /// Allowance that the wrong-entry counter is subtracted from in OnWrongPin; when the
        /// counter reaches this value, the screen closes.
        /// </summary>
        private const int ATTEMPTS_ON_THIS_SCREEN = 3;

        private readonly IAuthenticationService _authenticationService;
        private readonly IEncryptionService _encryptionService;
        private readonly IToastsManager _toastsManager;
        private readonly IPopUpsManager _popUpsManager;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<ChangePinViewModel> _log;

        /// <summary>
        /// Held between CreateNewPin and ConfirmNewPin; the repeated entry must equal it.
        /// </summary>
        private string _newPin;
        /// <summary>
        /// Set only after a successful unlock, so CreateNewPin can refuse a new PIN equal to the
        /// current one.
        /// </summary>
        private string _oldPin;
        /// <summary>
        /// Handler for the current step, which ConfirmCommand calls; it is reassigned as the flow
        /// advances or goes back.
        /// </summary>
        private ConfirmedAction confirmed;

        private int _pinLength = 4;
        private string _enteredPin = "";
        /// <summary>
        /// Starts with the login page title; ShowSetPinStep and CreateNewPin replace it for the
        /// later steps.
        /// </summary>
        private string _title = LocalizedResources.Instance["Label.LoginPage.Title"];

        private bool _showBackButton;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public int PinLength
        {
            get => _pinLength;
            set => SetProperty(ref _pinLength, value);
        }

        public string Pin
        {
            get => _enteredPin;
            set => SetProperty(ref _enteredPin, value);
        }

        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        public ICommand CancelCommand { get; }
        public ICommand ConfirmCommand { get; }
        

        public ChangePinViewModel( 
            IAuthenticationService authenticationService,
            IEncryptionService encryptionService,
            IToastsManager toastsManager,
            IPopUpsManager popUpsManager,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger<ChangePinViewModel> log)
        {
            _authenticationService = authenticationService;
            _encryptionService = encryptionService;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;

            PinLength = 4;

            // The flow always starts by verifying the current PIN.
            confirmed = ConfirmOldPin;

            // Close runs on the thread pool, and the command does not wait for it.
            CancelCommand = new Command(() => { Task.Run(Close); });
            ConfirmCommand = new Command(() => { confirmed?.Invoke(); });
        }

        private async Task Close()
        {
            // Both stored PINs are dropped before leaving, so neither stays referenced by this
            // view model after cancel or success.
            _oldPin = _newPin = null;
            await _navigationService.NavigateBack();
        }

        private void ConfirmOldPin()
        {
            // The entry is copied and the field cleared on the calling thread before the
            // background work starts, so the next entry begins empty whatever the unlock outcome.
            string enteredOldPin = Pin;
            Pin = string.Empty;

            Task.Run(async () =>
            {
                try
                {
                    #region Correct
                    await _popUpsManager.ShowLoadingPopup();
                    var unlockOutcome = await _encryptionService.UnlockWithPinAsync(enteredOldPin);
                    // Unlocked advances to new-PIN entry and records the verified PIN. Every other
                    // outcome leaves the delegate on this step, so the user can try again.
                    switch (unlockOutcome)
                    {
                        case MasterKey.UnlockOutcome.Unlocked:
                            ShowSetPinStep();
                            _oldPin = enteredOldPin;
                            return;
                        case MasterKey.UnlockOutcome.WrongPin:
                            await OnWrongPin();
                            return;
                        // A missing or invalidated key gets a 7-second message, longer than the
                        // 3-second transient error below.
                        case MasterKey.UnlockOutcome.KeyMissing:
                        case MasterKey.UnlockOutcome.KeyInvalidated:
                            _toastsManager.ShowErrorToast(
                                LocalizedResources.Instance["MasterKey.DataUnavailable.Message"], "", false, 7000);
                            return;
                        default:
                            _toastsManager.ShowErrorToast(
                                LocalizedResources.Instance["MasterKey.Error.Transient"], "", false, 3000);
                            return;
                    } 
                    #endregion
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Error while confirming old PIN");
                    _diagnosticService.TrackError(ex);
                }
                finally
                {
                    // Runs on every return path and after a caught exception, including after
                    // OnWrongPin, so the loading popup closes.
                    await _popUpsManager.CloseLoadingPopup();
                }
            });
        }

        /// <summary>
        /// Builds the wrong-PIN toast, adding a suffix chosen from the attempts left, and closes
        /// the screen when none remain.
        /// </summary>
        private async Task OnWrongPin()
        {
            var errorMessage = LocalizedResources.Instance["Toast.Error.WrongPin"];

            int CountOfAttempts = await _authenticationService.GetCounterForIncorrectPinEntries();
            // Example: a counter of 1 gives 2 left, 2 gives 1 left, and 3 gives 0, which also
            // navigates back. A counter of 0 or above 3 falls to default, and the toast shows only
            // the base message.
            int attemptsLeft = ATTEMPTS_ON_THIS_SCREEN - CountOfAttempts;

            switch (attemptsLeft)
            {
                case 2:
                    errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePin2AttemptsLeft"];
                    break;
                case 1:
                    errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePin1AttemptLeft"];
                    break;
                case 0:
                    errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePinZeroAttemptsLeft"];
                    // At zero attempts left, the page navigates back before the toast is shown.
                    await _navigationService.NavigateBack();
                    break;
                default:
                    break;
            }

            _toastsManager.ShowErrorToast(errorMessage, "", false, 5000);
        }

        private void CreateNewPin()
        {
            try
            {
                // A new PIN equal to the verified one is refused with a toast, and Pin is left as
                // entered.
                if(_oldPin != Pin)
                {
                    _newPin = Pin;
                    Pin = string.Empty;

                    // ReapeatPinState
                    Title = LocalizedResources.Instance["ChangePinPage.Label.RepeatTitle"];
                    // The void delegate receives an async lambda, so the command does not wait for
                    // ConfirmNewPin; that method catches its own exceptions.
                    confirmed = async () => await ConfirmNewPin();
                }
                else
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["ChangePinPage.Error.SamePIN"], "", false, 3000);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while setting new PIN");
                _diagnosticService.TrackError(ex);
            }
        }

        private async Task ConfirmNewPin()
        {
            try
            {
                if (_newPin == Pin)
                {
                    Pin = string.Empty;

                    #region Correct
                    await _popUpsManager.ShowLoadingPopup();
                    MasterKey.HardwareOutcome outcome;
                    // The inner finally closes the loading popup even when ChangePinAsync throws,
                    // before the outer catch logs the exception.
                    try
                    {
                        outcome = await _encryptionService.ChangePinAsync(_newPin);
                    }
                    finally
                    {
                        await _popUpsManager.CloseLoadingPopup();
                    }

                    // On failure the flow stays on the repeat step, with Pin already cleared and
                    // _newPin still set. Confirming again retries only if the same PIN is entered
                    // again.
                    if (outcome != MasterKey.HardwareOutcome.Success)
                    {
                        _toastsManager.ShowErrorToast(
                            LocalizedResources.Instance["MasterKey.Error.Transient"], "", false, 3000);
                        return;
                    }

                    // Close clears both stored PINs and navigates back before the success is
                    // logged and tracked.
                    await Close();
                    _log.LogDebug("The entered PIN matchеs");
                    _diagnosticService.TrackEvent("PINChanged");
                    #endregion
                }
                else
                {
                    // A mismatch keeps the repeat step and the stored new PIN, and Pin is not
                    // cleared here.
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.WrongPin"], "", false, 3000);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while confirming new PIN");
                _diagnosticService.TrackError(ex);
            }
        }

        #region ELM
        /// <summary>
        /// Moves to new-PIN entry by changing the title and pointing the confirm handler at
        /// CreateNewPin. It is used after a successful unlock and by the back button.
        /// </summary>
        private void ShowSetPinStep()
        {
            Title = LocalizedResources.Instance["ChangePinPage.Label.NewPinTitle"];
            confirmed = CreateNewPin;
        }

        /// <summary>
        /// When ShowBackButton is true, back returns to new-PIN entry without clearing _newPin;
        /// otherwise it closes the page the same way Cancel does.
        /// </summary>
        public void OnBackButtonPressed()
        {
            if (ShowBackButton)
            {
                ShowSetPinStep();
            }
            else
            {
                Task.Run(Close);
            }
        }
        #endregion ELM

        /// <summary>
        /// Parameterless handler type held by the confirmed field.
        /// </summary>
        private delegate void ConfirmedAction();
    }
}
