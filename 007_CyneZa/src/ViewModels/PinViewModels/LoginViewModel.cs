using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.MasterKey;
using CyneZa.Modules.AppStartup;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;

namespace CyneZa.ViewModels.PinViewModels
{
    /// <summary>
    /// Unlocks the master key with the PIN or, where enabled, with biometrics, then lets the
    /// startup handler finish the start (the shell, or the pending link). Every wrong PIN is
    /// counted by the master key service through SecureStorageAttemptCounter; at the tenth all
    /// data is wiped and the user is sent back to onboarding, as AppStartupHandler does at start.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>The same limit AppStartupHandler wipes at on startup.</summary>
        private const int MAX_PIN_ATTEMPTS = 10;

        private readonly IAuthenticationService _authenticationService;
        private readonly IEncryptionService _encryptionService;
        private readonly IWipeDataService _wipeDataService;
        private readonly IAppSessionLifetimeTracker _appSessionLifetimeTracker;
        private readonly IAppStartupHandler _appStartupHandler;
        private readonly IToastsManager _toastsManager;
        private readonly IPopUpsManager _popUpsManager;
        private readonly INavigationService _navigationService;
        private readonly ILogger<LoginViewModel> _log;

        private CancellationTokenSource _biometricCts;
        private bool _isResume;
        private int _isBusy;

        private string _pin = string.Empty;
        private int _pinLength = 4;
        private int _countOfAttempts = MAX_PIN_ATTEMPTS;
        private bool _isBiometricAvailable;

        public string Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        public int PinLength
        {
            get => _pinLength;
            set => SetProperty(ref _pinLength, value);
        }

        /// <summary>Attempts left before the data is wiped.</summary>
        public int CountOfAttempts
        {
            get => _countOfAttempts;
            set => SetProperty(ref _countOfAttempts, value);
        }

        public bool IsBiometricAvailable
        {
            get => _isBiometricAvailable;
            set => SetProperty(ref _isBiometricAvailable, value);
        }

        public ICommand ConfirmCommand { get; }
        public ICommand StartBiometricCommand { get; }

        public LoginViewModel(IAuthenticationService authenticationService,
            IEncryptionService encryptionService,
            IWipeDataService wipeDataService,
            IAppSessionLifetimeTracker appSessionLifetimeTracker,
            IAppStartupHandler appStartupHandler,
            IToastsManager toastsManager,
            IPopUpsManager popUpsManager,
            INavigationService navigationService,
            ILogger<LoginViewModel> log)
        {
            _authenticationService = authenticationService;
            _encryptionService = encryptionService;
            _wipeDataService = wipeDataService;
            _appSessionLifetimeTracker = appSessionLifetimeTracker;
            _appStartupHandler = appStartupHandler;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _log = log;

            ConfirmCommand = new Command(parameter =>
            {
                // The PIN is taken and the dots cleared at once, so typing on cannot change the
                // value being checked.
                string pin = parameter as string ?? Pin;
                Pin = string.Empty;
                Task.Run(() => OnPinEntered(pin));
            });
            StartBiometricCommand = new Command(() => Task.Run(OnStartBiometric));
        }

        async Task OnPinEntered(string pin)
        {
            if (string.IsNullOrEmpty(pin) || Interlocked.Exchange(ref _isBusy, 1) == 1)
                return;

            try
            {
                await _popUpsManager.ShowLoadingPopup();
                UnlockOutcome outcome;
                try
                {
                    outcome = await _encryptionService.UnlockWithPinAsync(pin);
                }
                finally
                {
                    await _popUpsManager.CloseLoadingPopup();
                }

                switch (outcome)
                {
                    case UnlockOutcome.Unlocked:
                        await OnUnlocked();
                        break;
                    case UnlockOutcome.WrongPin:
                        await OnWrongPin();
                        break;
                    case UnlockOutcome.KeyMissing:
                    case UnlockOutcome.KeyInvalidated:
                    case UnlockOutcome.DataCorrupt:
                        _toastsManager.ShowErrorToast(LocalizedResources.Instance["MasterKey.DataUnavailable.Message"], "", false, 7000);
                        break;
                    default:
                        _toastsManager.ShowErrorToast(LocalizedResources.Instance["MasterKey.Error.Transient"], "", false, 3000);
                        break;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while checking the PIN");
            }
            finally
            {
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        async Task OnWrongPin()
        {
            // The master key service has already counted this attempt.
            int incorrectCount = await _authenticationService.GetCounterForIncorrectPinEntries();
            CountOfAttempts = Math.Max(0, MAX_PIN_ATTEMPTS - incorrectCount);
            _log.LogWarning("Wrong PIN entered, {Count} incorrect entries", incorrectCount);

            if (incorrectCount >= MAX_PIN_ATTEMPTS)
            {
                _log.LogWarning("Wrong-PIN limit reached, wiping all data");
                _encryptionService.DestroyKeys();
                await _wipeDataService.WipeAllData();
                await _navigationService.SetRootPage<OnboardingPage>();
                return;
            }

            _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.WrongPin"],
                LocalizedResources.Instance["Toast.Error.WrongPin.AttemptsLeft"], false, 5000);
        }

        async Task OnStartBiometric()
        {
            if (!IsBiometricAvailable || Interlocked.Exchange(ref _isBusy, 1) == 1)
                return;

            try
            {
                var outcome = await _encryptionService.UnlockWithBiometricAsync(_biometricCts?.Token ?? CancellationToken.None);
                if (outcome == UnlockOutcome.Unlocked)
                {
                    await OnUnlocked();
                }
                else if (outcome != UnlockOutcome.Cancelled)
                {
                    _log.LogWarning("Biometric unlock failed: {Outcome}", outcome);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error during biometric unlock");
            }
            finally
            {
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }

        async Task OnUnlocked()
        {
            _log.LogInformation("User authenticated on the login page");
            _appSessionLifetimeTracker.OnAuthenticationSuccessful();
            // A resume pops this modal page, a cold start sets the shell; a pending link is
            // started either way.
            await _appStartupHandler.CompleteStartupAsync(_isResume);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            if (parameter is LoginPageParams loginPageParams)
            {
                // A link that arrives while this page is shown waits in the link store until the
                // start is completed.
                if (loginPageParams.IsOpenedWithLink)
                {
                    if (!string.IsNullOrEmpty(loginPageParams.ScannedLink))
                        AppLinkingUtil.SetLinking(loginPageParams.ScannedLink);
                    return;
                }
                _isResume = loginPageParams.IsResume;
            }

            try
            {
                Pin = string.Empty;
                CountOfAttempts = Math.Max(0, MAX_PIN_ATTEMPTS - await _authenticationService.GetCounterForIncorrectPinEntries());
                IsBiometricAvailable = _authenticationService.IsBiometricEnabled()
                    && _encryptionService.HasBiometricWrap()
                    && await _authenticationService.IsAvailableBiometric();

                _biometricCts?.Cancel();
                _biometricCts?.Dispose();
                _biometricCts = new CancellationTokenSource();

                // Where enabled, the biometric prompt opens by itself (a root page gets no
                // OnNavigatedTo); the button opens it again.
                if (IsBiometricAvailable)
                    _ = Task.Run(OnStartBiometric);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while preparing the login page");
            }
        }

        public override Task OnClosing()
        {
            _biometricCts?.Cancel();
            _biometricCts?.Dispose();
            _biometricCts = null;
            return base.OnClosing();
        }
    }
}
