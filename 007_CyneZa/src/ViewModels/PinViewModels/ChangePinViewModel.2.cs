/*
 * Drives a three-step PIN change: confirm the current PIN, enter a new one, then repeat it.
 * ConfirmCommand invokes whatever handler the confirmed field holds, and each step replaces that
 * field with the next step's handler, so the same button moves the flow forward. The old-PIN check
 * increases a failed-attempt counter before comparing and resets it on success; once the returned
 * count reaches 3, the page navigates back. When the repeated PIN matches, it becomes the secure
 * password, is cached and saved as UTF-8 bytes, and the page closes.
 */
using System.Text;
using System.Windows.Input;
using CyneZa.Interfaces;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Security;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels.PinViewModels;

public class ChangePinViewModel : ViewModelBase
{
    #region FIELDS AND PROPS

    private readonly IAuthenticationService _authenticationService;
    private readonly IToastsManager _toastsManager;
    private readonly IPopUpsManager _popUpsManager;
    private readonly INavigationService _navigationService;
    private readonly IDiagnosticService _diagnosticService;

    private readonly ILogger<ChangePinViewModel> _log;

    private int _pinLength = 4;
    private string _enteredPin = "";
    private string _title = LocalizedResources.Instance["Label.LoginPage.Title"];
    private bool _showBackButton = false;
    private string _newPin;
    private string _oldPin;
    /// <summary>
    /// Handler for the current step; ConfirmOldPin, ShowSetPinStep and CreateNewPin each move the
    /// flow on by replacing it.
    /// </summary>
    private ConfirmedAction confirmed;

    public string Title { get => _title; set => SetProperty(ref _title, value); }
    public int PinLength { get => _pinLength; set => SetProperty(ref _pinLength, value); }
    public string Pin { get => _enteredPin; set => SetProperty(ref _enteredPin, value); }
    public bool ShowBackButton { get => _showBackButton; set => SetProperty(ref _showBackButton, value); }

    public ICommand CancelCommand { get; }
    public ICommand ConfirmCommand { get; }
    #endregion //FIELDS AND PROPS

    #region CONSTRUCTORS

    public ChangePinViewModel(
        IAuthenticationService authenticationService,
        IToastsManager toastsManager,
        IPopUpsManager popUpsManager,
        INavigationService navigationService,
        IDiagnosticService diagnosticService,
        ILogger<ChangePinViewModel> log)
    {
        _authenticationService = authenticationService;
        _toastsManager = toastsManager;
        _popUpsManager = popUpsManager;
        _navigationService = navigationService;
        _diagnosticService = diagnosticService;
        _log = log;
        PinLength = 4;

        // The flow starts at the old-PIN check; a null handler would make ConfirmCommand do
        // nothing, because the null-conditional invoke skips it.
        confirmed = ConfirmOldPin;
        // Close runs on a thread-pool task that is not awaited, so the command returns at once.
        CancelCommand = new Command(() => Task.Run(Close));
        ConfirmCommand = new Command(() => confirmed?.Invoke());
    }
    #endregion //CONSTRUCTORS

    async Task Close()
    {
        await _navigationService.NavigateBack();
    }

    private void ConfirmOldPin()
    {
        // Pin is read before the background task starts, so later edits to the bound property
        // can't change the value being checked.
        var pin = Pin;
        _ = Task.Run(async () =>
        {
            try
            {
                await _popUpsManager.ShowLoadingPopup();

                // The counter goes up before the comparison, so every attempt counts until the
                // reset on success, and the returned count drives the remaining-attempts text.
                var countOfIncorrectEntriesOfPin = await _authenticationService.IncreaseCounterForIncorrectPinEntries();

                if (_authenticationService.ConfirmCachedPin(pin))
                {
                    _authenticationService.ResetCounterForIncorrectPinEntries();
                    ShowSetPinStep();
                    // Kept so CreateNewPin can reject a new PIN equal to the current one.
                    _oldPin = pin;
                }
                else
                {
                    string errorMessage = LocalizedResources.Instance["Toast.Error.WrongPin"];
                    // Example: a returned count of 1 gives 2 attempts left, and 3 gives 0, which
                    // also navigates back; counts above 3 go negative, fall to default and show
                    // only the base message.
                    int countOfRemainingAttempts = 3 - countOfIncorrectEntriesOfPin;
                    switch (countOfRemainingAttempts)
                    {
                        case 2:
                            errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePin2AttemptsLeft"];
                            break;
                        case 1:
                            errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePin1AttemptLeft"];
                            break;
                        case 0:
                            errorMessage += " " + LocalizedResources.Instance["Toast.Error.WrongPin.ChangePinZeroAttemptsLeft"];
                            await _navigationService.NavigateBack();
                            break;
                        default:
                            break;
                    }
                    _toastsManager.ShowErrorToast(errorMessage, "", false, 5000);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while confirming old PIN");
                _diagnosticService.TrackError(ex);
            }
            finally
            {
                // The finally block runs after success, a wrong PIN or an exception, so the
                // loading popup opened above is closed in each case.
                await _popUpsManager.CloseLoadingPopup();
            }
        });
    }

    private void CreateNewPin()
    {
        try
        {
            // On rejection the handler stays CreateNewPin, so the next confirm checks a fresh
            // entry again.
            if (_oldPin != Pin)
            {
                _newPin = Pin;
                Title = LocalizedResources.Instance["ChangePinPage.Label.RepeatTitle"];
                // From now on a confirm compares the entry with the stored _newPin.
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
            // On a mismatch the handler and _newPin stay as they are, so the user can retry the
            // repeat step.
            if (_newPin == Pin)
            {
                // The secure password is updated first; the same PIN is then cached and persisted
                // as UTF-8 bytes before the page closes.
                await CryptoHelper.UpdateSecurePassword(_newPin);
                var convertedPin = Encoding.UTF8.GetBytes(_newPin);
                _authenticationService.CachePin(convertedPin);
                await _authenticationService.SavePin(convertedPin);
                await Close();
                _log.LogDebug("The entered PIN matchеs");
                _diagnosticService.TrackEvent("PINChanged");
            }
            else
            {
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.WrongPin"], "", false, 3000);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error while confirming new PIN");
            _diagnosticService.TrackError(ex);
        }
    }

    private void ShowSetPinStep()
    {
        Title = LocalizedResources.Instance["ChangePinPage.Label.NewPinTitle"];
        confirmed = new ConfirmedAction(CreateNewPin);
    }

    /// <summary>
    /// If ShowBackButton is set, back returns to new-PIN entry instead of leaving; otherwise the
    /// page closes on an unawaited background task.
    /// </summary>
    public void OnBackButtonPressed()
    {
        if (ShowBackButton)
        {
            ShowSetPinStep();
        }
        else
        {
            _ = Task.Run(Close);
        }
    }

    /// <summary>
    /// Parameterless signature shared by the step handlers held in confirmed.
    /// </summary>
    private delegate void ConfirmedAction();
}
