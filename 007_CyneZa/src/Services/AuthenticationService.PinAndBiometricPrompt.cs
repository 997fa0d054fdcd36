/*
 * Holds the user's PIN in a process-wide static byte array and in platform secure storage, and
 * runs the biometric prompt. CachePin sets the in-memory copy, GetCachedPin and ConfirmCachedPin
 * read it, and ClearCachedPin zeroes it. SavePin, GetPinAsync and WipePin write, read and remove
 * the stored copy as UTF-8 text under one key.
 */
using Valvavan.SDK.Communication;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Pages;
using Microsoft.Extensions.Logging;
using Plugin.Fingerprint;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace CyneZa.Services;

public partial class AuthenticationService
{
    #region Fields
    /// <summary>
    /// Pin code, cached after application launch
    /// </summary>
    static byte[] _cachedPin;

    #endregion



    /// <summary>
    /// Authenticate the user with biometry
    /// </summary>
    public async Task<bool> AuthenticateBiometric(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Plugin.Fingerprint.Abstractions.FingerprintAuthenticationResult auth = null;
        // The prompt runs on the main thread, and auth is read only after this awaited call
        // completes.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            auth = await CrossFingerprint.Current.AuthenticateAsync(new Plugin.Fingerprint.Abstractions.AuthenticationRequestConfiguration(LocalizedResources.Instance["Dialog.BiometricAuth.Title"], "Valvavan Mobile Authenticator")
            {
                AllowAlternativeAuthentication = false
            }, cancellationToken);
        });

        _log?.LogDebug($"Result of authentication: {auth.Status}");

        // Only a successful prompt resets the incorrect-PIN counter; other outcomes return false
        // and leave it unchanged.
        if (auth.Authenticated)
        {
            ResetCounterForIncorrectPinEntries();
            return true;
        }

        return false;
    }

    #region Cache Pin

    /// <summary>
    /// Store pin in memory
    /// </summary>
    public void CachePin(byte[] pin)
    {
        // The caller's array itself is kept, so ClearCachedPin later zeroes that same array.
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
        // The atomic swap hands the old array to one caller only, which overwrites its bytes.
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

        // For example, "1234" encodes to bytes 49,50,51,52, and the cached array must match it in
        // length and content.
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


}
