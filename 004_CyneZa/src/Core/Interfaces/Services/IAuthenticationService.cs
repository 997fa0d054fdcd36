/*
 * Declares the contract for unlocking with biometrics or a PIN: turning biometrics on and off,
 * storing, caching and wiping the PIN, and tracking failed PIN entries with a counter and a
 * timestamp that sets the wait before the next try.
 */
using System;
using System.Threading.Tasks;

namespace CyneZa.Core.Interfaces.Services;

public interface IAuthenticationService
{
    Task<bool> IsAvailableBiometric();

    Task<bool> AuthenticateBiometric();

    Task EnableBiometric();

    void DisableBiometric();

    bool IsBiometricEnabled();

    Task SavePin(byte[] pin);

    void CachePin(byte[] pin);

    byte[]? GetCachedPin();

    bool ConfirmCachedPin(string actualPin);

    Task<string?> GetPinAsync();

    void WipePin();

    Task<int> IncreaseCounterForIncorrectPinEntries();

    Task<int> GetCounterForIncorrectPinEntries();

    void ResetCounterForIncorrectPinEntries();

    Task SaveTimestampOfIncorrectPinEntry(DateTime? timestamp = null);

    Task<TimeSpan> GetRemainingTimeUntilNextPinEntryAttempt();

    void RemoveTimestampOfLastIncorrectPinEntry();
}
