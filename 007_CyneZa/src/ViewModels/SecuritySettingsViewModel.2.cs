/*
 * Backs a security settings page with a PIN change entry, a biometric toggle and a read-only
 * session lifetime label. Each navigation to the page creates a fresh cancellation source, reads
 * biometric availability and the stored biometric setting into both the bound flag and a saved
 * copy, and formats the session lifetime. When the biometric command runs and the flag differs
 * from the saved copy, a biometric prompt is shown. Success persists the new value and updates the
 * saved copy; refusal, cancellation or an error restores the flag from the saved copy. Leaving or
 * closing the page cancels the source and sets it to null, which ends any pending prompt.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.PinPages;
using CyneZa.Interfaces.Modules;
using Microsoft.Extensions.Logging;

namespace CyneZa.ViewModels;

public class SecuritySettingsViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly IAuthenticationService _authenticationService;
    private readonly IUserProfileService _userProfileService;
    private readonly IToastsManager _toastsManager;
    private readonly ILogger<SecuritySettingsViewModel> _log;

    /// <summary>
    /// Created in OnNavigatingTo, then cancelled, disposed and set to null when the page is left or
    /// closed; while it is null, prompts run with a default token that is never cancelled.
    /// </summary>
    private CancellationTokenSource? _biometricCts;

    private bool _isBiometricAvailable;
    public bool IsBiometricAvailable
    {
        get => _isBiometricAvailable;
        set => SetProperty(ref _isBiometricAvailable, value);
    }

    private bool _isBiometricEnabled;
    public bool IsBiometricEnabled
    {
        get => _isBiometricEnabled;
        set => SetProperty(ref _isBiometricEnabled, value);
    }

    /// <summary>
    /// Holds the last value known to be persisted; it is used both to detect a pending change and
    /// to roll the toggle back.
    /// </summary>
    private bool _savedIsBiometricEnabled;

    private string _sessionLifetimeText;
    public string SessionLifetimeText
    {
        get => _sessionLifetimeText;
        set => SetProperty(ref _sessionLifetimeText, value);
    }

    public Command ChangePinCommand { get; }
    public Command ChangeBiometricCommand { get; }

    public SecuritySettingsViewModel(
        INavigationService navigationService,
        IAuthenticationService authenticationService,
        IUserProfileService userProfileService,
        IToastsManager toastsManager,
        ILogger<SecuritySettingsViewModel> log)
    {
        _navigationService = navigationService;
        _authenticationService = authenticationService;
        _userProfileService = userProfileService;
        _toastsManager = toastsManager;
        _log = log;

        // Both handlers run through Task.Run without being awaited, so each handler catches and
        // logs its own failures.
        ChangePinCommand = new Command(() => Task.Run(OnChangePinPressed));
        ChangeBiometricCommand = new Command(() => Task.Run(OnChangeBiometric));
    }

    private async Task OnChangePinPressed()
    {
        try
        {
            var failedEnterPinCount = await _authenticationService.GetCounterForIncorrectPinEntries();

            // Three or more recorded wrong PIN entries block the change: counts 0 to 2 open
            // ChangePinPage, and a count of 3 shows the locked toast.
            if (failedEnterPinCount < 3)
            {
                await _navigationService.NavigateToPage<ChangePinPage>();
            }
            else
            {
                await _toastsManager.ShowErrorToastAsync(
                    LocalizedResources.Instance["Toast.Error.ChangePin.LockedFeature"]);
            }
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error navigating to ChangePinPage");
        }
    }

    private void OnChangeBiometric()
    {
        // The whole flow is posted to the main thread, so the rollback assignments to
        // IsBiometricEnabled also run there.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                // The prompt runs only when the toggle differs from the saved value and biometrics
                // are available; otherwise the toggle is left as it is.
                if (_savedIsBiometricEnabled != IsBiometricEnabled &&
                    await _authenticationService.IsAvailableBiometric())
                {
                    try
                    {
                        var hasPermission = await _authenticationService.AuthenticateBiometric(
                            _biometricCts?.Token ?? default);

                        if (hasPermission)
                        {
                            // The setting is persisted only after successful authentication, and
                            // the saved copy then follows, so a later command with no change does
                            // nothing.
                            if (IsBiometricEnabled)
                                _authenticationService.EnableBiometric();
                            else
                                _authenticationService.DisableBiometric();

                            _savedIsBiometricEnabled = IsBiometricEnabled;
                        }
                        else
                        {
                            IsBiometricEnabled = _savedIsBiometricEnabled;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        _log.LogDebug("Biometric authentication was canceled (e.g. page closed)");
                        IsBiometricEnabled = _savedIsBiometricEnabled;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error changing biometric setting");
                IsBiometricEnabled = _savedIsBiometricEnabled;
            }
        });
    }

    public override async Task OnNavigatingTo(object parameter)
    {
        try
        {
            // A source left from an earlier visit is cancelled and disposed before the new one is
            // created.
            _biometricCts?.Cancel();
            _biometricCts?.Dispose();
            _biometricCts = new CancellationTokenSource();

            IsBiometricAvailable = await _authenticationService.IsAvailableBiometric();
            // The flag and its saved copy start out equal, so no prompt runs until the toggle
            // changes.
            _savedIsBiometricEnabled = IsBiometricEnabled = _authenticationService.IsBiometricEnabled();

            var sessionLifetime = await _userProfileService.GetEffectiveSessionLifetimeAsync();
            SessionLifetimeText = FormatSessionLifetime(sessionLifetime);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error loading security settings");
            // Any failure while loading, including the biometric reads, makes the label fall back
            // to 30 seconds, which uses the plural seconds text.
            SessionLifetimeText = FormatSessionLifetime(30);
        }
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
            // Errors here are logged at debug level and not rethrown, so leaving or closing the
            // page goes on.
            _log?.LogDebug(ex, "Error canceling biometric authentication");
        }
    }

    /// <summary>
    /// Builds the label from whole seconds. An input of 0 yields the always text. At 60 or more,
    /// whole minutes are shown and the remainder is dropped, so 90 gives the singular minute text
    /// and 150 gives the minutes text with 2. Below 60, an input of 1 gives the singular second
    /// text and 45 is formatted as 45. The chosen time text is then placed into the info template.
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

            return string.Format(
                LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Info"],
                timeText);
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "Error formatting session lifetime");
            // Any failure while looking up or formatting the texts returns the error text instead
            // of throwing.
            return LocalizedResources.Instance["SecuritySettingsPage.SessionLifetime.Error"];
        }
    }
}
