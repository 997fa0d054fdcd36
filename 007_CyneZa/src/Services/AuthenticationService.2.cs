using Valvavan.SDK.Communication;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using CyneZa.Pages.ProgressIndicatorPages;
using CyneZa.Pages.SettingsPages;
using Microsoft.Extensions.Logging;
using Plugin.Fingerprint;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace CyneZa.Services;

public class AuthenticationService : IAuthenticationService
{
    #region Fields
    const short PIN_ENTRY_PAUSE_TIME = 180;     // seconds of pause

    readonly ILogger<AuthenticationService> _log;
    
    /// <summary>
    /// Pin code, cached after application launch
    /// </summary>
    static byte[] _cachedPin;

    /// <summary>
    /// UTC timestamp of the last entry of incorrect pin
    /// </summary>
    static DateTime? _timestampOfLastIncorrectPinEntry;
    #endregion



    public AuthenticationService(ILogger<AuthenticationService> log)
    {
        _log = log;
    }



    /// <summary>
    /// Check is biometry is available on the device
    /// </summary>
    public async Task<bool> IsAvailableBiometric()
    {
        var isAvailable = await CrossFingerprint.Current.IsAvailableAsync(allowAlternativeAuthentication: false);
        return isAvailable;
    }

    /// <summary>
    /// Authenticate the user with biometry
    /// </summary>
    public async Task<bool> AuthenticateBiometric(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResult auth = null;
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            auth = await CrossFingerprint.Current.AuthenticateAsync(new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration(LocalizedResources.Instance["Dialog.BiometricAuth.Title"], "Valvavan Mobile Authenticator")
            {
                AllowAlternativeAuthentication = false
            }, cancellationToken);
        });

        _log?.LogDebug($"Result of authentication: {auth.Status}");

        if (auth.Authenticated)
        {
            Preferences.Set("EnteredWrongPinCounter", 0);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Enable authentication with biometry
    /// </summary>
    public void EnableBiometric()
    {
        Preferences.Set(Defines.USER_AUTHENTICATION_TYPE_KEY, UserAuthenticationType.BiometricLogin.ToString());
    }

    /// <summary>
    /// Disable authentication with biometry
    /// </summary>
    public void DisableBiometric()
    {
        Preferences.Set(Defines.USER_AUTHENTICATION_TYPE_KEY, UserAuthenticationType.PinLogin.ToString());
    }

    /// <summary>
    /// Check if sutentication with biometry is enabled
    /// </summary>
    public bool IsBiometricEnabled()
    {
        return Preferences.Get(Defines.USER_AUTHENTICATION_TYPE_KEY, string.Empty) == UserAuthenticationType.BiometricLogin.ToString();
    }


    #region Cache Pin

    /// <summary>
    /// Store pin in memory
    /// </summary>
    public void CachePin(byte[] pin)
    {
        _cachedPin = pin;
    }

    /// <summary>
    /// Get an array of pins from memory
    /// </summary>
    public byte[] GetCachedPin()
    {
        return _cachedPin;
    }

    public bool IsPinCached()
    {
        return _cachedPin is not null && _cachedPin.Length > 0;
    }

    public void ClearCachedPin()
    {
        var pin = Interlocked.Exchange(ref _cachedPin, null);
        if (pin is not null)
            CryptographicOperations.ZeroMemory(pin);
    }
    #endregion


    #region Pin in secure storage

    public async Task SavePin(byte[] pin)
    {
        string pinStr = Encoding.UTF8.GetString(pin);
        await SecureStorage.SetAsync(Defines.LOGIN_PIN_KEY, pinStr);
    }

    public bool ConfirmCachedPin(string actualPin)
    {
        var actualPinBytes = Encoding.UTF8.GetBytes(actualPin);

        return Enumerable.SequenceEqual(actualPinBytes, _cachedPin);
    }

    public async Task<string> GetPinAsync()
    {
        var pin = await SecureStorage.GetAsync(Defines.LOGIN_PIN_KEY);
        return pin;
    }

    public void WipePin()
    {
        SecureStorage.Remove(Defines.LOGIN_PIN_KEY);
    }
    #endregion


    #region Pin attempt counter and timestamp

    public async Task<int> IncreaseCounterForIncorrectPinEntries()
    {
        _log?.LogInformation("Increasing counter for incorrect PIN entries");

        var counterForIncorrectPinEntries = await GetCounterForIncorrectPinEntries() + 1;
        await SecureStorage.SetAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY, counterForIncorrectPinEntries.ToString());
        return counterForIncorrectPinEntries;
    }

    public async Task<int> GetCounterForIncorrectPinEntries()
    {
        _log?.LogInformation("Getting counter for incorrect PIN entries");

        var counterForIncorrectPinEntries = await SecureStorage.GetAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);

        if (!string.IsNullOrEmpty(counterForIncorrectPinEntries))
            return int.Parse(counterForIncorrectPinEntries);

        else
            return 0;
    }

    public void ResetCounterForIncorrectPinEntries()
    {
        _log?.LogInformation("Reset counter for incorrect PIN entries");

        SecureStorage.Remove(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);
    }

    public async Task SaveTimestampOfIncorrectPinEntry(DateTime? timestamp = null)
    {
        timestamp ??= DateTime.UtcNow;
        await SecureStorage.SetAsync(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY, timestamp.Value.ToString());
        _timestampOfLastIncorrectPinEntry = timestamp;
    }

    public async Task<TimeSpan> GetRemainingTimeUntilNextPinEntryAttempt()
    {
        if (_timestampOfLastIncorrectPinEntry == null)
        {
            var stringTimestampOfLastIncorrectPinEntry = await SecureStorage.GetAsync(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);

            if (!string.IsNullOrEmpty(stringTimestampOfLastIncorrectPinEntry))
                _timestampOfLastIncorrectPinEntry = DateTime.Parse(stringTimestampOfLastIncorrectPinEntry);
            else
                return TimeSpan.Zero;
        }

        var pauseTime = TimeSpan.FromSeconds(PIN_ENTRY_PAUSE_TIME);
        var timeSpanBetweenLastPingEntryAndNow = DateTime.UtcNow - _timestampOfLastIncorrectPinEntry.Value;

        if (timeSpanBetweenLastPingEntryAndNow < pauseTime)
            return pauseTime - timeSpanBetweenLastPingEntryAndNow;
        else
            return TimeSpan.Zero;
    }

    public void RemoveTimestampOfLastIncorrectPinEntry()
    {
        SecureStorage.Remove(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);
        _timestampOfLastIncorrectPinEntry = null;
    }
    #endregion
}
