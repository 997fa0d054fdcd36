/*
 * Stores the user's choice between biometric and PIN login in app settings. It also tracks wrong
 * PIN entries in secure storage: a running count and the time of the last failure. From that time
 * it works out how long the user must wait before the next attempt, which is PIN_ENTRY_PAUSE_TIME
 * seconds after the last saved failure. Callers decide when to increase, reset and save these
 * values.
 */
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using Plugin.Fingerprint;
using System;
using System.Threading.Tasks;
using static CyneZa.Defines;

namespace CyneZa.Services;

public partial class AuthenticationService : IAuthenticationService
{
    /// <summary>
    /// Lockout length in seconds, so three minutes.
    /// </summary>
    private const short PIN_ENTRY_PAUSE_TIME = 180;

    private readonly ILogger<AuthenticationService> _log;
    /// <summary>
    /// Static, so all instances share one cached timestamp; once loaded or saved it stands in for
    /// the stored value until RemoveTimestampOfLastIncorrectPinEntry clears both.
    /// </summary>
    private static DateTime? _timestampOfLastIncorrectPinEntry;

    public AuthenticationService(ILogger<AuthenticationService> log)
    {
        _log = log;
    }

    public async Task<bool> IsAvailableBiometric()
    {
        return await CrossFingerprint.Current.IsAvailableAsync();
    }

    public Task EnableBiometric()
    {
        AppSettings.Set(USER_AUTHENTICATION_TYPE_KEY, UserAuthenticationType.BiometricLogin.ToString());
        return Task.CompletedTask;
    }

    public void DisableBiometric()
    {
        AppSettings.Set(USER_AUTHENTICATION_TYPE_KEY, UserAuthenticationType.PinLogin.ToString());
    }

    public bool IsBiometricEnabled()
    {
        // A missing key reads as an empty string and therefore counts as PIN login.
        return AppSettings.Get(USER_AUTHENTICATION_TYPE_KEY, string.Empty) == UserAuthenticationType.BiometricLogin.ToString();
    }

    public async Task<int> IncreaseCounterForIncorrectPinEntries()
    {
        _log.LogInformation("Increasing counter for incorrect PIN entries");
        int counterForIncorrectPinEntries = await GetCounterForIncorrectPinEntries();
        counterForIncorrectPinEntries++;
        // The count is stored as text; GetCounterForIncorrectPinEntries parses it back with
        // int.Parse.
        await SecureStorage.SetAsync(COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY, counterForIncorrectPinEntries.ToString());

        return counterForIncorrectPinEntries;
    }


    public async Task<int> GetCounterForIncorrectPinEntries()
    {
        _log.LogInformation("Getting counter for incorrect PIN entries");
        string incorrectPinEntriesCounter = await SecureStorage.GetAsync(COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);
        // A missing or empty entry means no failures so far.
        if (!string.IsNullOrEmpty(incorrectPinEntriesCounter))
        {
            return int.Parse(incorrectPinEntriesCounter);
        }

        return 0;
    }

    public void ResetCounterForIncorrectPinEntries()
    {
        _log.LogInformation("Reset counter for incorrect PIN entries");
        SecureStorage.Remove(COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);
    }

    public async Task SaveTimestampOfIncorrectPinEntry(DateTime? timestamp = null)
    {
        // Without an argument the current UTC time is recorded.
        timestamp ??= DateTime.UtcNow;
        await SecureStorage.SetAsync(TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY, timestamp.Value.ToString());
        _timestampOfLastIncorrectPinEntry = timestamp;
    }

    public async Task<TimeSpan> GetRemainingTimeUntilNextPinEntryAttempt()
    {
        if (!_timestampOfLastIncorrectPinEntry.HasValue)
        {
            string timestampString = await SecureStorage.GetAsync(TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);
            if (!string.IsNullOrEmpty(timestampString))
            {
                _timestampOfLastIncorrectPinEntry = DateTime.Parse(timestampString);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        var timeUntilNextPinEntryAttempt = TimeSpan.FromSeconds(PIN_ENTRY_PAUSE_TIME);
        // Example: last failure at 10:00:00 and now 10:01:00 gives 60 s passed, less than 180 s,
        // so 120 s remain; from 10:03:00 on the result is zero.
        var passedTimeAfterIncorrectPinEntry = DateTime.UtcNow - _timestampOfLastIncorrectPinEntry.Value;

        if (passedTimeAfterIncorrectPinEntry < timeUntilNextPinEntryAttempt)
        {
            return timeUntilNextPinEntryAttempt - passedTimeAfterIncorrectPinEntry;
        }

        return TimeSpan.Zero;
    }

    public void RemoveTimestampOfLastIncorrectPinEntry()
    {
        SecureStorage.Remove(TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);
        _timestampOfLastIncorrectPinEntry = null;
    }
}
