using CyneZa.MasterKey;

namespace CyneZa.Interfaces.Services;

public interface IEncryptionService
{
    /// <summary>
    /// Initializes decryption using the provided PIN. If initialization is successful, it indicates that the PIN is correct.
    /// </summary>
    /// <param name="pin">The PIN provided by the user for decryption.</param>
    /// <returns>Task resulting in true if initialization is successful, otherwise false.</returns>
    Task<bool> TryInitializeEncryption(byte[] pin);

    /// <summary>
    /// Indicates whether the encryption service has been initialized with info
    /// obtained from platform APIs (keychain, KeyStore).
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// Initializes the encryption service with a random key.
    /// This method is called before wiping application data.
    /// It allows all file saving methods to be called without exceptions.
    /// If currently initialized, this method does nothing.
    /// </summary>
    void Deinitialize();

    bool HasBiometricWrap();
    Task<UnlockOutcome> UnlockWithPinAsync(string pin);
    Task<UnlockOutcome> UnlockWithBiometricAsync(CancellationToken cancellationToken);
    Task<MigrationOutcome> MigrateAtStartAsync(bool temporaryPinMode, bool keepKeyInMemory);
    Task<bool> PrepareForRegistrationAsync();
    Task<UnlockOutcome> UnwrapRegistrationHoldAsync();
    Task<HardwareOutcome> SetFirstPinAsync(string pin);
    Task<HardwareOutcome> ChangePinAsync(string newPin);
    Task<HardwareOutcome> EnableBiometricAsync();
    Task<HardwareOutcome> DisableBiometricAsync();
    void DestroyKeys();
}
