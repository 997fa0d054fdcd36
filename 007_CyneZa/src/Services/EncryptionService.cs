using System.Security.Cryptography;
using System.Text;
using CyneZa.Interfaces.Services;
using CyneZa.Security;
using CyneZa.MasterKey;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services;

// Owns the lock state. It unlocks the master key with a PIN or with biometrics, migrates
// installs that still hold the stored-PIN format, and keeps the key in memory through
// CryptoHelper.
public class EncryptionService : IEncryptionService
{
    private readonly MasterKeyService _masterKeys;
    private readonly MasterKeyMigration _migration;
    private readonly IMasterKeyHardware _hardware;
    private readonly IWrapEntryStore _store;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILogger<EncryptionService> _log;

    public bool IsInitialized => CryptoHelper.IsInitialized;

    public EncryptionService(MasterKeyService masterKeys, MasterKeyMigration migration,
        IMasterKeyHardware hardware, IWrapEntryStore store, IAuthenticationService authenticationService,
        ILogger<EncryptionService> log)
    {
        _masterKeys = masterKeys;
        _migration = migration;
        _hardware = hardware;
        _store = store;
        _authenticationService = authenticationService;
        _log = log;
    }

    public void Deinitialize()
    {
        CryptoHelper.Deinitialize();
        _log.LogInformation("Encryption deinitialized, master key dropped from memory");
    }

    // The PIN check of the master-key flow: true once the PIN unlocks the key into memory.
    public async Task<bool> TryInitializeEncryption(byte[] pin) =>
        await UnlockWithPinAsync(Encoding.UTF8.GetString(pin)) == UnlockOutcome.Unlocked;

    /// <summary>
    /// An entry that cannot be read or parsed counts as absent, so this reports false for it too.
    /// </summary>
    public bool HasBiometricWrap() => ReadEntry()?.Biometric != null;

    public Task<UnlockOutcome> UnlockWithPinAsync(string pin) => Task.Run(() =>
    {
        // Only this byte copy can be zeroed afterwards; the string itself is immutable and stays
        // as given.
        byte[] pinBytes = Encoding.UTF8.GetBytes(pin);
        try
        {
            // Stores that cannot be read are reported as such; a store still in the earlier
            // format is migrated with this PIN.
            MigrationState state = _migration.GetState();
            if (state == MigrationState.Unreadable)
                return Accept(new UnlockResult(UnlockOutcome.Transient, null), "PIN");
            // Every readable state other than NotNeeded goes through the migration path, not only
            // AtStart.
            if (state != MigrationState.NotNeeded)
            {
                (UnlockResult unlocked, MigrationOutcome migrated) =
                    _migration.MigrateAtPinEntry(pinBytes, _authenticationService.IsBiometricEnabled());
                // The migration result is acted on only after a successful unlock, so a wrong PIN
                // never turns biometrics off.
                if (unlocked.Outcome == UnlockOutcome.Unlocked)
                    OnMigrated(migrated, "PIN entry");
                return Accept(unlocked, "PIN");
            }

            return Accept(_masterKeys.UnlockWithPin(pinBytes), "PIN");
        }
        finally
        {
            CryptographicOperations.ZeroMemory(pinBytes);
        }
    });

    public async Task<UnlockOutcome> UnlockWithBiometricAsync(CancellationToken cancellationToken)
    {
        // The continuation need not return to the caller's context; Accept only touches
        // CryptoHelper and the log.
        UnlockResult result = await _masterKeys.UnlockWithBiometricAsync(cancellationToken).ConfigureAwait(false);
        return Accept(result, "biometric");
    }

    // Migrates the earlier format at start-up; the recovered key is kept in memory only when
    // asked for, and zeroed here either way.
    public Task<MigrationOutcome> MigrateAtStartAsync(bool temporaryPinMode, bool keepKeyInMemory) =>
        Task.Run(() =>
        {
            MigrationState state = _migration.GetState();
            if (state == MigrationState.Unreadable)
            {
                _log.LogWarning("Migration at the first start skipped: the stores could not be read");
                return MigrationOutcome.Failed;
            }
            // Only AtStart (a stored PIN to migrate with) migrates; any other readable state reports NotNeeded and leaves
            // memory unchanged.
            if (state != MigrationState.AtStart)
                return MigrationOutcome.NotNeeded;

            MigrationResult result = _migration.MigrateAtStart(temporaryPinMode, _authenticationService.IsBiometricEnabled());
            OnMigrated(result.Outcome, "first start");

            byte[] key = result.MasterKey;
            if (key != null)
            {
                if (keepKeyInMemory)
                    CryptoHelper.Initialize(key);
                // The array is zeroed whether or not it went into memory, so no copy lingers here.
                CryptographicOperations.ZeroMemory(key);
            }
            return result.Outcome;
        });

    public Task<bool> PrepareForRegistrationAsync() => Task.Run(() =>
    {
        WrapEntry entry = ReadEntry();

        // A key already in memory with an entry on disk is kept; a pending registration hold
        // without a PIN puts the app back into temporary PIN mode.
        if (CryptoHelper.IsInitialized && entry != null)
        {
            // A key in memory with a hold but no PIN means the first PIN is still owed.
            if (entry.RegistrationHold != null && entry.Pin == null)
                AppSettings.Set(Defines.IS_TEMPORARY_PIN_MODE, true);
            return true;
        }

        // Wraps exist but their key is not in memory: a fresh key would strand them for good.
        if (entry != null || _migration.GetState() != MigrationState.NotNeeded)
        {
            _log.LogError("Registration found master-key wraps it cannot use without their key in memory");
            return false;
        }
        // The fresh key below replaces the one in memory.
        if (CryptoHelper.IsInitialized)
            _log.LogWarning("The key in memory has no wrap on disk; the registration holds a new one");

        // A fresh key, held for the registration until the first PIN is set.
        byte[] key = RandomNumberGenerator.GetBytes(32);
        try
        {
            HardwareOutcome held = _masterKeys.HoldForRegistration(key);
            // On failure nothing goes into memory and temporary PIN mode is not set, so the memory
            // never holds a key that has no wrap.
            if (held != HardwareOutcome.Success)
            {
                _log.LogError("Holding the registration's master key failed: {Outcome}", held);
                return false;
            }

            CryptoHelper.Initialize(key);
            AppSettings.Set(Defines.IS_TEMPORARY_PIN_MODE, true);
            _log.LogInformation("Master key created and held for the registration until a PIN is set");
            return true;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }
    });

    public Task<UnlockOutcome> UnwrapRegistrationHoldAsync() =>
        Task.Run(() => Accept(_masterKeys.UnwrapRegistrationHold(), "registration hold"));

    // Takes the key from memory, else from the registration hold, else from a migration of
    // the earlier format or a fresh key, and wraps it under the first PIN.
    public Task<HardwareOutcome> SetFirstPinAsync(string pin) => Task.Run(() =>
    {
        WrapEntry entry = ReadEntry();
        // This throws rather than returning an outcome, so callers must take the change path once
        // a PIN exists.
        if (entry?.Pin != null)
            throw new InvalidOperationException("A PIN is set already; changing it checks the old one first");

        bool carryHold = entry?.RegistrationHold != null;
        byte[] masterKey;
        if (CryptoHelper.IsInitialized)
        {
            // SetPin zeroes this array, so it has to be a copy and not the key held in memory.
            masterKey = CryptoHelper.CopyMasterKey();
        }
        else if (carryHold)
        {
            UnlockResult unwrapped = _masterKeys.UnwrapRegistrationHold();
            if (unwrapped.MasterKey == null)
            {
                _log.LogError("Unwrapping the registration hold for the first PIN failed: {Outcome}", unwrapped.Outcome);
                return HardwareOutcome.Transient;
            }
            masterKey = unwrapped.MasterKey;
        }
        else
        {
            // No key in memory and no hold: an install in the earlier format is migrated
            // rather than re-keyed.
            switch (_migration.GetState())
            {
                case MigrationState.NotNeeded:
                    masterKey = RandomNumberGenerator.GetBytes(32);
                    break;
                case MigrationState.AtStart:
                    // Temporary PIN mode on and biometrics off: the first PIN is being set, so no
                    // biometric wrap is carried over.
                    MigrationResult migrated = _migration.MigrateAtStart(true, false);
                    OnMigrated(migrated.Outcome, "first PIN");
                    if (migrated.MasterKey == null)
                        return HardwareOutcome.Transient;
                    masterKey = migrated.MasterKey;
                    // The hold is released with the PIN only when the migration reports Migrated.
                    carryHold = migrated.Outcome == MigrationOutcome.Migrated;
                    break;
                default:
                    _log.LogError("The first PIN found no key in memory or held, and the earlier format may hold one");
                    return HardwareOutcome.Transient;
            }
        }

        return SetPin(masterKey, pin, releaseHold: carryHold, "first PIN");
    });

    public Task<HardwareOutcome> ChangePinAsync(string newPin) =>
        Task.Run(() => SetPin(CryptoHelper.CopyMasterKey(), newPin, releaseHold: false, "PIN change"));

    public Task<HardwareOutcome> EnableBiometricAsync() => Task.Run(() =>
    {
        byte[] masterKey = CryptoHelper.CopyMasterKey();
        try
        {
            HardwareOutcome outcome = _masterKeys.EnableBiometric(masterKey);
            _log.LogInformation("Biometric wrap created: {Outcome}", outcome);
            return outcome;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(masterKey);
        }
    });

    public Task<HardwareOutcome> DisableBiometricAsync() => Task.Run(() =>
    {
        HardwareOutcome outcome = _masterKeys.DisableBiometric();
        _log.LogInformation("Biometric wrap deleted: {Outcome}", outcome);
        return outcome;
    });

    public void DestroyKeys()
    {
        // Only the hardware keys are deleted; the key in memory stays until Deinitialize.
        _hardware.DeleteAll();
        _log.LogInformation("Master-key hardware keys deleted");
    }

    // Wraps the key under the PIN; the key and the PIN bytes are zeroed here whatever the
    // outcome, and the key goes into memory once the wrap is written.
    private HardwareOutcome SetPin(byte[] masterKey, string pin, bool releaseHold, string what)
    {
        byte[] pinBytes = Encoding.UTF8.GetBytes(pin);
        try
        {
            HardwareOutcome outcome = _masterKeys.SetPin(masterKey, pinBytes, releaseHold);
            if (outcome == HardwareOutcome.Success)
            {
                // Initialize runs before the finally block zeroes masterKey.
                CryptoHelper.Initialize(masterKey);
                // The entry is read again only for the log; if it cannot be read, the values are
                // logged empty.
                PinWrapRecord record = ReadEntry()?.Pin;
                // The stretching parameters and the key alias are not secrets.
                _log.LogInformation("PIN wrap written for the {What}: N={Steps}, key {Alias}",
                    what, record?.Steps, record?.KeyAlias);
            }
            else
            {
                _log.LogError("Writing the PIN wrap for the {What} failed: {Outcome}", what, outcome);
            }
            return outcome;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(pinBytes);
            CryptographicOperations.ZeroMemory(masterKey);
        }
    }

    /// <summary>
    /// A key goes into memory only when the result carries one; otherwise whatever is in memory is
    /// left as it was. The outcome is returned either way.
    /// </summary>
    private UnlockOutcome Accept(UnlockResult result, string how)
    {
        byte[] key = result.MasterKey;
        if (key != null)
        {
            CryptoHelper.Initialize(key);
            CryptographicOperations.ZeroMemory(key);
        }
        _log.LogInformation("Unlock by {How}: {Outcome}", how, result.Outcome);
        return result.Outcome;
    }

    // When the migration needs the biometric wrap registered again, biometrics are turned
    // off and a flag records why.
    private void OnMigrated(MigrationOutcome outcome, string when)
    {
        _log.LogInformation("Migration from the stored-PIN format at {When}: {Outcome}", when, outcome);
        if (outcome == MigrationOutcome.MigratedWithoutBiometric)
        {
            _authenticationService.DisableBiometric();
            AppSettings.Set(Defines.BIOMETRIC_TURNED_OFF_AT_MIGRATION, true);
        }
    }

    private WrapEntry ReadEntry()
    {
        try
        {
            string json = _store.Read();
            // A missing value means no entry; read and parse errors are also turned into null
            // below.
            return json == null ? null : WrapEntry.Parse(json);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Reading the wrap entry failed");
            return null;
        }
    }
}
