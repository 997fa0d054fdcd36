namespace CyneZa.Interfaces.Services;

public interface IAuthenticationService
{
    /// <summary>
    /// Determines if biometric automatic identification is supported and at least one biometric data is configured.
    /// </summary>
    /// <returns>true if biometric is supported and at least one biometric data is configured</returns>
    Task<bool> IsAvailableBiometric();

    /// <summary>
    /// Triggers biometric user identification.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token to cancel the biometric authentication</param>
    /// <returns>true if identification is successful</returns>
    Task<bool> AuthenticateBiometric(CancellationToken cancellationToken = default);

    /// <summary>
    /// Enables biometric. Requires manual pin to be provided if no PIN cached.
    /// </summary>
    Task EnableBiometric();

    /// <summary>
    /// Disables biometric
    /// </summary>
    void DisableBiometric();

    /// <summary>
    /// Checks if biometric is enabled
    /// </summary>
    /// <returns>true if biometric is enabled</returns>
    bool IsBiometricEnabled();

    /// <summary>
    /// Derives a PIN-specific key and securely stores it using platform secure storage.
    /// </summary>
    Task SavePin(byte[] pin);

    /// <summary>
    /// Caches the pin in memory if either PIN or biometric auth is enabled.
    /// </summary>
    void CachePin(byte[] pin);

    /// <summary>
    /// Gets the cached pin if any.
    /// </summary>
    /// <returns>Cached pin or null</returns>
    byte[] GetCachedPin();

    /// <summary>
    /// Checks whether there is a cached pin
    /// </summary>
    /// <returns>true if a pin is cached</returns>
    bool IsPinCached();

    /// <summary>
    /// Clears the cached pin if any.
    /// </summary>
    void ClearCachedPin();

    /// <summary>
    /// Compares the given PIN to the currently cached PIN.
    /// </summary>
    bool ConfirmCachedPin(string actualPin);

    /// <summary>
    /// Gets the most recently saved Valvavan PIN from secure storage.
    /// </summary>
    /// <returns>A task whose result is the PIN as a UTF-8 string.</returns>
    Task<string> GetPinAsync();

    /// <summary>
    /// Deletes the saved Valvavan PIN from secure storage.
    /// </summary>
    void WipePin();

    /// <summary>
    /// Increments the counter of incorrect PIN entries in secure storage.
    /// </summary>
    /// <returns>A task whose result is the updated number of incorrect PIN entries.</returns>
    Task<int> IncreaseCounterForIncorrectPinEntries();

    /// <summary>
    /// Retrieves the number of incorrect PIN entries.
    /// </summary>
    /// <returns>
    /// A task whose result is the count of failed PIN attempts; returns 0 if no entries are stored.
    /// </returns>
    Task<int> GetCounterForIncorrectPinEntries();

    /// <summary>
    /// Removes the stored counter of incorrect PIN entries, effectively resetting it.
    /// </summary>
    void ResetCounterForIncorrectPinEntries();

    /// <summary>
    /// Gets the timestamp of the most recent incorrect PIN entry and stores it in secure storage.
    /// If timestamp is null the security logic will handle it and use current time of the system.
    /// </summary>
    /// <param name="timestamp">Optional specific timestamp to store. If null, current UTC time will be used.</param>
    /// <returns>A task that completes once the timestamp is saved.</returns>
    Task SaveTimestampOfIncorrectPinEntry(DateTime? timestamp = null);

    /// <summary>
    /// Calculates the time remaining before the next PIN entry attempt is allowed.
    /// </summary>
    /// <returns>
    /// A task whose result is the <see cref="TimeSpan"/> remaining until the next allowed attempt;
    /// returns <see cref="TimeSpan.Zero"/> if no timestamp is stored or the delay has elapsed.
    /// </returns>
    Task<TimeSpan> GetRemainingTimeUntilNextPinEntryAttempt();

    /// <summary>
    /// Removes the timestamp of the last incorrect PIN entry from secure storage.
    /// </summary>
    void RemoveTimestampOfLastIncorrectPinEntry();
}
