/*
 * Handles the repeat step of PIN setup by comparing the entry with the PIN passed in on
 * navigation, and on a match sets up encryption before moving on. In temporary-PIN mode, which is
 * a preference flag, encryption is first initialized silently; the secure password then becomes
 * the new PIN, which is cached and saved, and the flag is removed. Otherwise encryption is
 * initialized directly from the PIN's UTF-8 bytes and the PIN is only cached. The user then goes
 * to the biometric page, the app shell or the registration scanner, and the confirm page is
 * closed. Cancelling wipes all data and returns to onboarding.
 */
using System.Text;
using System.Windows.Input;
using CyneZa.Interfaces;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Security;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels.PinViewModels;

public class ConfirmPinViewModel : ViewModelBase
{
    #region FIELDS AND PROPS

    private readonly IAuthenticationService _authenticationService;
    private readonly IWipeDataService _wipeDataService;
    private readonly IEncryptionService _encryptionService;
    private readonly IToastsManager _toastsManager;
    private readonly IPopUpsManager _popUpsManager;
    private readonly INavigationService _navigationService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
    
    private readonly ILogger<ConfirmPinViewModel> _log;

    /// <summary>
    /// PIN from the previous step, set in OnNavigatingTo; the new entry must equal it exactly.
    /// </summary>
    private string _pinToRepeat;
    private int _countOfSteps = 4;
    private string _pin = "";
    /// <summary>
    /// Set in OnNavigatingTo; it chooses both the step count and the page shown after setup.
    /// </summary>
    private bool _isBiometricAvailable;

    public string Pin { get => _pin; set => SetProperty(ref _pin, value); }
    public int CountOfSteps { get => _countOfSteps; set => SetProperty(ref _countOfSteps, value); }
    /// <summary>
    /// Fixed at 4: with biometrics the flow has 5 steps and this is the fourth, without them it is
    /// the last of 4.
    /// </summary>
    public int CurrentStep => 4;

    public ICommand CancelCommand { get; }
    public ICommand ConfirmCommand { get; }
    #endregion //FIELDS AND PROPS

    public ConfirmPinViewModel(
        IAuthenticationService authenticationService,
        IWipeDataService wipeDataService,
        IEncryptionService encryptionService,
        IToastsManager toastsManager,
        IPopUpsManager popUpsManager,
        INavigationService navigationService,
        IDiagnosticService diagnosticService,
        EncryptionInitializationHelper encryptionInitializationHelper,
        ILogger<ConfirmPinViewModel> log)
    {
        _authenticationService = authenticationService;
        _wipeDataService = wipeDataService;
        _encryptionService = encryptionService;
        _toastsManager = toastsManager;
        _popUpsManager = popUpsManager;
        _navigationService = navigationService;
        _diagnosticService = diagnosticService;
        _encryptionInitializationHelper = encryptionInitializationHelper;
        _log = log;

        // Cancelling discards everything, not just this PIN, because Close wipes all stored data.
        CancelCommand = new Command(Close);
        ConfirmCommand = new Command(Confirmed);
    }

    void Confirmed()
    {
        // Read before the task starts, so the comparison uses the value present when confirm was
        // pressed.
        var pin = Pin;
        _ = Task.Run(async () =>
        {
            try
            {
                if (_pinToRepeat == pin)
                {
                    _log.LogInformation("The entered PIN matchеs");
                    // Defaults to false when the preference is absent, which selects the normal
                    // initialization path.
                    bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);

                    try
                    {
                        await _popUpsManager.ShowLoadingPopup();

                        if (isTemporaryPinMode)
                        {
                            _log.LogInformation("Updating encryption password from temporary PIN to user PIN");

                            // Encryption is brought up without the new PIN first, so that the
                            // secure password can then be switched to it.
                            bool isInitialized = await _encryptionInitializationHelper
                                .TryInitializeEncryptionSilentlyAsync();

                            if (isInitialized)
                            {
                                await CryptoHelper.UpdateSecurePassword(pin);

                                var convertedPin = Encoding.UTF8.GetBytes(pin);
                                _authenticationService.CachePin(convertedPin);
                                await _authenticationService.SavePin(convertedPin);

                                // The flag is cleared only after the PIN is saved; if
                                // initialization fails, the flag stays and the return below skips
                                // navigation.
                                Preferences.Remove(Defines.IS_TEMPORARY_PIN_MODE);

                                _log.LogInformation("Encryption password updated successfully");
                            }
                            else
                            {
                                _toastsManager.ShowErrorToast(
                                    LocalizedResources.Instance["Toast.Error.FailedEncryptionInitialization"],
                                    "",
                                    false,
                                    3000);

                                _log.LogError("Failed to re-initialize encryption after PIN update");
                                await _popUpsManager.CloseAllPopups();
                                // Leaves the task early, so navigation, DisableBiometric and the
                                // success log are all skipped.
                                return;
                            }
                        }
                        else
                        {
                            _log.LogInformation("Trying to initialize encryption");

                            if (await _encryptionService.TryInitializeEncryption(Encoding.UTF8.GetBytes(pin)))
                            {
                                _log.LogInformation("Encryption was initialized");
                                // Unlike the temporary path, the PIN is only cached here and
                                // SavePin is not called.
                                _authenticationService.CachePin(Encoding.UTF8.GetBytes(pin));
                            }
                            else
                            {
                                _toastsManager.ShowErrorToast(
                                    LocalizedResources.Instance["Toast.Error.FailedEncryptionInitialization"],
                                    "",
                                    false,
                                    3000);

                                _log.LogInformation("Encryption initialization was failed");
                                await _popUpsManager.CloseAllPopups();
                                return;
                            }
                        }

                        _log.LogInformation("Encryption is initialized");

                        // Order of choice: the biometric page comes first even in temporary mode,
                        // then AppShell in temporary mode, then the registration scanner.
                        if (_isBiometricAvailable)
                        {
                            _log.LogInformation("Navigating to biometric setting page");
                            await _popUpsManager.CloseAllPopups();
                            await _navigationService.NavigateToPage<BiometricEnablingPage>();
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
                            await _navigationService.NavigateToPage<RegistrationScannerPage>();
                        }

                        // The confirm page is closed only after the next page has been opened.
                        await _navigationService.Close<Pages.PinPages.ConfirmPinPage>(true);

                        // Close all popups when biometric is available and NOT in temporary PIN mode
                        if (_isBiometricAvailable && !isTemporaryPinMode)
                        {
                            await _popUpsManager.CloseAllPopups();
                        }
                    }
                    catch
                    {
                        // Popups are closed before rethrowing so the loading popup doesn't stay
                        // open; the outer catch then logs the error and shows a toast.
                        await _popUpsManager.CloseAllPopups();
                        throw;
                    }

                    // Runs after any successful navigation, including the one to the biometric
                    // page.
                    _authenticationService.DisableBiometric();
                    _log.LogInformation("Finished pin setup successfully");
                }
                else
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.WrongPin"], "", false, 3000);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                _diagnosticService.TrackError(ex);
                // The raw exception message is shown to the user as the toast text.
                _toastsManager.ShowErrorToast(ex.Message, "", false, 3000);
            }
        });
    }

    private async void Close()
    {
        // The wipe is awaited before the root is reset to onboarding.
        await _wipeDataService.WipeAllData();
        await _navigationService.SetRootPage<OnboardingPage>();
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        // A parameter that isn't a string leaves null here, which the initial empty entry does not
        // equal.
        _pinToRepeat = parameter as string;
        _isBiometricAvailable = await _authenticationService.IsAvailableBiometric();
        // One extra step counts when biometrics can be enabled after the PIN.
        CountOfSteps = _isBiometricAvailable ? 5 : 4;
    }
}
