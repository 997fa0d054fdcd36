/*
 * Backs the security settings page: changing the PIN, toggling biometric unlock and showing the
 * session lifetime. OnNavigatingTo creates a fresh cancellation source, reads whether biometrics
 * are available and whether unlock is on, and formats the effective session lifetime. The toggle
 * binds to IsBiometricEnabled. OnChangeBiometric compares it with _savedIsBiometricEnabled, the
 * last confirmed state, to decide whether to enable or disable, and it restores the toggle from
 * that value on failure. Leaving or closing the page cancels and drops the cancellation source so
 * a pending biometric prompt stops.
 */
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.PinPages;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels
{
    public class SecuritySettingsViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IEncryptionService _encryptionService;
        private readonly IUserProfileService _userProfileService;
        private readonly IToastsManager _toastsManager;
        private readonly ILogger<SecuritySettingsViewModel> _log;
        /// <summary>
        /// Recreated on each OnNavigatingTo and set to null when leaving or closing the page. Its
        /// token is passed to the biometric unlock prompt.
        /// </summary>
        private System.Threading.CancellationTokenSource? _biometricCts;
        private bool _isBiometricAvailable;
        private bool _isBiometricEnabled;
        /// <summary>
        /// The last biometric state confirmed through the services. It is used to detect a toggle
        /// change and to roll the toggle back after an error.
        /// </summary>
        private bool _savedIsBiometricEnabled;
        private string? _sessionLifetimeText;

        public Command ChangePinCommand { get; }
        public Command ChangeBiometricCommand { get; }

        public bool IsBiometricAvailable
        {
            get => _isBiometricAvailable;
            set => SetProperty(ref _isBiometricAvailable, value);
        }
        public bool IsBiometricEnabled
        {
            get => _isBiometricEnabled;
            set => SetProperty(ref _isBiometricEnabled, value);
        }
        public string? SessionLifetimeText
        {
            get => _sessionLifetimeText;
            set => SetProperty(ref _sessionLifetimeText, value);
        }

        public SecuritySettingsViewModel(INavigationService navigationService, IAuthenticationService authenticationService,
            IEncryptionService encryptionService, IUserProfileService userProfileService, IToastsManager toastsManager,
            ILogger<SecuritySettingsViewModel> log)
        {
            _navigationService = navigationService;
            _authenticationService = authenticationService;
            _encryptionService = encryptionService;
            _userProfileService = userProfileService;
            _toastsManager = toastsManager;
            _log = log;

            // Both handlers start on a thread-pool thread through Task.Run. The biometric handler
            // moves its work back to the main thread itself.
            ChangePinCommand = new Command(() => Task.Run(OnChangePinPressed));
            ChangeBiometricCommand = new Command(() => Task.Run(OnChangeBiometric));
        }

        async Task OnChangePinPressed()
        {
            try
            {
                var countIncorrectPin = await _authenticationService.GetCounterForIncorrectPinEntries();

                // The change is refused at three or more recorded incorrect PIN entries. For
                // example, a count of 2 still opens ChangePinPage, while 3 shows the
                // locked-feature toast.
                if (countIncorrectPin < 3)
                {
                    await _navigationService.NavigateToPage<ChangePinPage>();
                }
                else
                {
                    await _toastsManager.ShowErrorToastAsync(LocalizedResources.Instance["Toast.Error.ChangePin.LockedFeature"],
                                                             displayDuration: 5000);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error navigating to ChangePinPage");
            }
        }

        void OnChangeBiometric()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Nothing happens when the toggle already matches the saved state, for example
                // when the value was just restored from _savedIsBiometricEnabled.
                if (_savedIsBiometricEnabled != IsBiometricEnabled)
                {
                    try
                    {
                        if (IsBiometricEnabled)
                        {
                            // The && short-circuits: when biometrics are unavailable,
                            // EnableBiometric is not called and both the toggle and the saved
                            // state become false.
                            var isBiometricEnabled = await _authenticationService.IsAvailableBiometric()
                                                  && await EnableBiometric();

                            IsBiometricEnabled = _savedIsBiometricEnabled = isBiometricEnabled;
                        }
                        else
                        {
                            // Disabling clears both the encryption wrap and the authentication
                            // flag, which are the two conditions IsBiometricUnlockOn checks.
                            await _encryptionService.DisableBiometricAsync();
                            _authenticationService.DisableBiometric();
                            _savedIsBiometricEnabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Error changing biometric unlock");
                        // Restores the toggle to the last confirmed state, so the view does not
                        // show a change that failed.
                        IsBiometricEnabled = _savedIsBiometricEnabled;
                    }
                }
            });
        }

        /// <summary>
        /// Enabling needs two steps to succeed: creating the biometric wrap, then a biometric
        /// unlock that returns Unlocked. Any other unlock outcome, or an exception from the prompt,
        /// calls DisableBiometricAsync before returning false or rethrowing. Only the Unlocked
        /// outcome sets the authentication flag.
        /// </summary>
        private async Task<bool> EnableBiometric()
        {
            var outcome = await _encryptionService.EnableBiometricAsync();
            if (outcome != MasterKey.HardwareOutcome.Success)
            {
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["MasterKey.Error.Transient"], displayDuration: 3000);
                return false;
            }

            MasterKey.UnlockOutcome unlock;
            try
            {
                // Without a current cancellation source, such as after leaving the page, the
                // default token is passed, so the prompt cannot be cancelled through it.
                unlock = await _encryptionService.UnlockWithBiometricAsync(_biometricCts?.Token ?? default);
            }
            catch
            {
                await _encryptionService.DisableBiometricAsync();
                throw;
            }
            if (unlock == MasterKey.UnlockOutcome.Unlocked)
            {
                _authenticationService.EnableBiometric();
                return true;
            }

            _log.LogInformation("Biometric unlock not enabled: the prompt ended with {Outcome}", unlock);
            await _encryptionService.DisableBiometricAsync();
            return false;
        }

        /// <summary>
        /// Unlock counts as on only when both the authentication flag and the stored biometric wrap
        /// are present.
        /// </summary>
        private bool IsBiometricUnlockOn() =>
            _authenticationService.IsBiometricEnabled() && _encryptionService.HasBiometricWrap();

        public override async Task OnNavigatingTo(object parameter)
        {
            try
            {
                // Cancels any prompt tied to the previous source before replacing it.
                _biometricCts?.Cancel();
                _biometricCts?.Dispose();
                _biometricCts = new System.Threading.CancellationTokenSource();

                IsBiometricAvailable = await _authenticationService.IsAvailableBiometric();
                // Both the toggle and the saved state start from the services, so the first toggle
                // change is measured against what is actually stored.
                _savedIsBiometricEnabled = IsBiometricEnabled = IsBiometricUnlockOn();

                var sessionLifetime = await _userProfileService.GetEffectiveSessionLifetimeAsync();
                SessionLifetimeText = FormatSessionLifetime(sessionLifetime);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error loading security settings");
                // On any load error, the text falls back to the formatting of 30 seconds.
                SessionLifetimeText = FormatSessionLifetime(30);
            }
        }

        public override Task OnNavigatedFrom(bool isForwardNavigation)
        {
            // Stops a pending biometric prompt when the page is left in either direction.
            CancelBiometricAuthentication();
            return base.OnNavigatedFrom(isForwardNavigation);
        }

        public override async Task OnClosing()
        {
            CancelBiometricAuthentication();
            await base.OnClosing();
        }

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
        /// Zero maps to the Always text. From 60 up, whole minutes come from integer division: 90
        /// gives 1 and the singular minute text, and 150 gives 2 minutes. Below 60, including
        /// negative values, the number is shown as seconds, with exactly 1 using the singular text.
        /// The phrase is inserted into the Info template, and any formatting exception returns the
        /// Error text instead.
        /// </summary>
        private string FormatSessionLifetime(int seconds)
        {
            try
            {
                if (seconds == 0)
                    return LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Always"];

                string timeText;
                if (seconds >= 60)
                {
                    int minutes = seconds / 60;
                    timeText = minutes == 1
                        ? LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Time.Minute"]
                        : string.Format(LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Time.Minutes"], minutes);
                }
                else
                {
                    timeText = seconds == 1
                        ? LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Time.Second"]
                        : string.Format(LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Time.Seconds"], seconds);
                }

                return string.Format(LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Info"], timeText);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error formatting session lifetime");
                return LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Error"];
            }
        }
    }
}
