/*
 * Handles login state. Biometric checks go through the fingerprint plugin, and the chosen login
 * page is kept in shared preferences. The PIN is kept both in a static in-memory cache and in
 * secure storage; EnableBiometric and ConfirmCachedPin read the cache that CachePin fills. Wrong
 * PIN entries are counted in secure storage. The time of the last wrong entry is saved there and
 * also held in a static field, and GetRemainingTimeUntilNextPinEntryAttempt computes a 180-second
 * wait from it.
 */
using CyneZa.Core.Interfaces.Services;
using CyneZa.Core.Localization;
using CyneZa.Core.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Text;

namespace CyneZa.Core.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Example: 40 seconds after a wrong entry, 140 seconds of the pause remain.
        /// </summary>
        private const short PIN_ENTRY_PAUSE_TIME = 180; // Pause in seconds between PIN entry attempts

        /// <summary>
        /// Static, so every instance shares the cached PIN. It starts as an empty array, so calling
        /// EnableBiometric before CachePin saves an empty PIN.
        /// </summary>
        private static byte[] _cachedPin = [];
        /// <summary>
        /// Static copy of the stored timestamp, loaded from storage on demand when it is null.
        /// </summary>
        private static DateTime? _timestampOfLastIncorrectPinEntry = null; // Time of the last entered wrong PIN

        private readonly ILogger<AuthenticationService> _log;

        public AuthenticationService(ILogger<AuthenticationService> log)
        {
            _log = log;
        }

        public async Task<bool> IsAvailableBiometric()
        {
            return await CrossFingerprint.Current.IsAvailableAsync();
        }

        public async Task<bool> AuthenticateBiometric()
        {
            // This starting value is what gets returned if the prompt throws.
            var auth = new FingerprintAuthenticationResult();

            // The prompt runs on the main thread; exceptions are logged and swallowed inside the
            // lambda, so the method still returns a result.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    auth = await CrossFingerprint.Current.AuthenticateAsync(
                        new AuthenticationRequestConfiguration(LocalizedResources.Instance["Dialog.BiometricAuth.Title"], "Valvavan Mobile Authenticator"));
                }
                catch (Exception ex)
                {
                    _log.LogError(ex.Message);
                }
            });

            _log?.LogDebug($"Result of authentication: {auth.Status}");

            return auth.Authenticated;
        }

        public async Task EnableBiometric()
        {
            // Persists the PIN last passed to CachePin so GetPinAsync can read it later, then
            // makes biometric login the first page.
            await SavePin(_cachedPin);
            SharedPreferences.Set(Defines.FIRST_PAGE_TYPE_KEY, TypeOfFirstPage.BiometricLogin.ToString());
        }

        public void DisableBiometric()
        {
            // Only switches the first page; the PIN saved by EnableBiometric stays in storage
            // until WipePin is called.
            SharedPreferences.Set(Defines.FIRST_PAGE_TYPE_KEY, TypeOfFirstPage.PinLogin.ToString());
        }

        public bool IsBiometricEnabled()
        {
            // Any other stored value, or none at all, counts as disabled.
            return SharedPreferences.Get(Defines.FIRST_PAGE_TYPE_KEY) == TypeOfFirstPage.BiometricLogin.ToString();
        }

        public void CachePin(byte[] pin)
        {
            // Stores a reference to the caller's array.
            _cachedPin = pin;
        }

        public byte[] GetCachedPin()
        {
            return _cachedPin;
        }

        public async Task SavePin(byte[] pin)
        {
            // Stored as a UTF-8 string, the same encoding ConfirmCachedPin uses to compare.
            var stringPin = Encoding.UTF8.GetString(pin);
            await SharedSecureStorage.SetAsync(Defines.LOGIN_PIN_KEY, stringPin);
        }

        public bool ConfirmCachedPin(string actualPin)
        {
            // Compares the UTF-8 bytes one by one. While nothing is cached, the result is true
            // only if actualPin is empty.
            return Encoding.UTF8.GetBytes(actualPin).SequenceEqual(_cachedPin);
        }

        public async Task<string> GetPinAsync()
        {
            // A missing entry comes back as an empty string instead of null.
            return await SharedSecureStorage.GetAsync(Defines.LOGIN_PIN_KEY) ?? string.Empty;
        }

        public void WipePin()
        {
            SharedSecureStorage.Remove(Defines.LOGIN_PIN_KEY);
        }

        public async Task<int> IncreaseCounterForIncorrectPinEntries()
        {
            _log.LogInformation("Increasing counter for incorrect PIN entries");

            var counterForIncorrectPinEntries = await GetCounterForIncorrectPinEntries();
            // The counter is stored as decimal text; for example, a stored "2" becomes "3" and the
            // method returns 3.
            counterForIncorrectPinEntries += 1;

            await SharedSecureStorage.SetAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY, counterForIncorrectPinEntries.ToString());

            return counterForIncorrectPinEntries;
        }

        public async Task<int> GetCounterForIncorrectPinEntries()
        {
            _log.LogInformation("Getting counter for incorrect PIN entries");

            var counter = await SharedSecureStorage.GetAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);

            // A missing or empty value counts as zero; text that is not a number makes int.Parse
            // throw.
            return !string.IsNullOrEmpty(counter) ? int.Parse(counter) : 0;
        }

        public void ResetCounterForIncorrectPinEntries()
        {
            _log.LogInformation("Reset counter for incorrect PIN entries");

            SharedSecureStorage.Remove(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);
        }

        public async Task SaveTimestampOfIncorrectPinEntry(DateTime? timestamp = null)
        {
            // Defaults to UTC because the remaining time is measured against DateTime.UtcNow.
            timestamp ??= DateTime.UtcNow;

            // Saved in the current culture's default format, which DateTime.Parse reads back
            // later.
            await SharedSecureStorage.SetAsync(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY, timestamp.Value.ToString());

            // Also cached so later checks can skip the storage read.
            _timestampOfLastIncorrectPinEntry = timestamp;
        }

        public async Task<TimeSpan> GetRemainingTimeUntilNextPinEntryAttempt()
        {
            // Falls back to storage only when nothing is cached, for example after a restart. No
            // stored timestamp means no wait.
            if (_timestampOfLastIncorrectPinEntry is null)
            {
                var timestampString = await SharedSecureStorage.GetAsync(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);

                if (!string.IsNullOrEmpty(timestampString))
                {
                    _timestampOfLastIncorrectPinEntry = DateTime.Parse(timestampString);
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }

            var pinEntryPauseTime = TimeSpan.FromSeconds(PIN_ENTRY_PAUSE_TIME);
            var timeSinceLastIncorrectPinEntry = DateTime.UtcNow - _timestampOfLastIncorrectPinEntry.Value;

            // Example: a wrong entry 100 seconds ago leaves 80 seconds; one 200 seconds ago gives
            // zero.
            if (timeSinceLastIncorrectPinEntry < pinEntryPauseTime)
            {
                return pinEntryPauseTime - timeSinceLastIncorrectPinEntry;
            }

            return TimeSpan.Zero;
        }

        public void RemoveTimestampOfLastIncorrectPinEntry()
        {
            SharedSecureStorage.Remove(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);

            // Clears the cached value too; otherwise GetRemainingTimeUntilNextPinEntryAttempt
            // would keep using the old timestamp.
            _timestampOfLastIncorrectPinEntry = null;
        }
    }
}
