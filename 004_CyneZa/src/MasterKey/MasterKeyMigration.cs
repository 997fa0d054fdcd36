using System.Security.Cryptography;

namespace CyneZa.MasterKey;

/// <summary>
/// Moves an installation off the legacy store. The key is reachable under the legacy PIN, so the fresh
/// master key is wrapped under the same PIN; no user action is needed. A PIN entered for the migration is
/// charged to the same unlock counter as any PIN attempt, so it gets no fresh budget.
/// </summary>
public sealed class MasterKeyMigration
{
    private readonly MasterKeyService _service;
    private readonly IWrapEntryStore _store;
    private readonly ILegacyMasterKeyStore _legacy;
    private readonly IAttemptCounter _counter;

    public MasterKeyMigration(MasterKeyService service, IWrapEntryStore store, ILegacyMasterKeyStore legacy,
        IAttemptCounter counter)
    {
        _service = service;
        _store = store;
        _legacy = legacy;
        _counter = counter;
    }

    /// <summary>What startup needs to know before the first PIN screen.</summary>
    public MigrationState GetState()
    {
        try
        {
            // The new store is checked first. Once a wrap entry exists, leftovers in the legacy
            // store never start a second migration.
            if (_store.Read() != null)
            {
                // Migrated earlier; remove anything a past failure left behind.
                TryDeleteLegacy();
                return MigrationState.NotNeeded;
            }

            if (!_legacy.HasWrap())
                return MigrationState.NotNeeded;

            // The stored PIN only exists when an older build saved it. An appropriate PIN in hand is all the
            // migration needs.
            var stored = _legacy.ReadStoredPin();
            if (stored == null)
                return MigrationState.AtPinEntry;

            // Only whether a PIN is stored matters here, so the copy is wiped at once.
            CryptographicOperations.ZeroMemory(stored);
            return MigrationState.AtStart;
        }
        catch (Exception)
        {
            // A store that throws gets its own state, so a failing read is never taken for a
            // finished migration.
            return MigrationState.Unreadable;
        }
    }

    /// <summary>
    /// Migrates using the stored PIN, before the first PIN screen. A null <c>MasterKey</c> means no key was
    /// unlocked and the caller asks the user; <see cref="MigrationOutcome.StalePin"/> means the
    /// stored PIN was wrong, and that fact is all it is given about what was stored.
    /// </summary>
    public MigrationResult MigrateAtStart(bool temporaryPinMode, bool biometricEnabled)
    {
        byte[]? storedPin;
        try
        {
            storedPin = _legacy.ReadStoredPin();
        }
        catch (Exception)
        {
            // A store the hardware cannot read is a failed start-up attempt, not corrupt data. Deleting the
            // PIN here would throw away the only key to data that is still fit, and the next start must find
            // it unchanged.
            return new MigrationResult(MigrationOutcome.Failed);
        }

        if (storedPin == null)
            return new MigrationResult(MigrationOutcome.NotNeeded);

        try
        {
            byte[]? key;
            try
            {
                key = _legacy.Unwrap(storedPin);
            }
            catch (Exception)
            {
                // The key refused for now. Keep the stored PIN, so the next start tries again.
                return new MigrationResult(MigrationOutcome.Failed);
            }

            // Null means the legacy store rejected the stored PIN. Deleting it makes the next
            // GetState return AtPinEntry, because the legacy wrap is still present.
            if (key == null)
            {
                TryDeleteStoredPin();
                return new MigrationResult(MigrationOutcome.StalePin);
            }

            // The key goes back to the caller even when Complete fails. In that case Complete has
            // not deleted the legacy store, so another try remains possible.
            return new MigrationResult(Complete(key, storedPin, temporaryPinMode, biometricEnabled), key);
        }
        finally
        {
            // This runs on every path after the read, including after Complete has used the PIN.
            CryptographicOperations.ZeroMemory(storedPin);
        }
    }

    /// <summary>
    /// Migrates from a freshly entered PIN, which charges one unlock attempt exactly as any PIN attempt
    /// would. The PIN matched a usable key, so <see cref="UnlockResult.MasterKey"/> goes to the caller.
    /// </summary>
    public (UnlockResult Unlock, MigrationOutcome MigrationOutcome) MigrateAtPinEntry(
        ReadOnlySpan<byte> pin,
        bool biometricEnabled)
    {
        int count;
        try
        {
            // The attempt is charged before the unwrap, so an attempt cut short by a crash still
            // counts.
            count = _counter.Read();
            _counter.Write(count + 1);
        }
        catch (Exception)
        {
            return (new UnlockResult(UnlockOutcome.Transient), MigrationOutcome.Failed);
        }

        byte[]? key;
        try
        {
            key = _legacy.Unwrap(pin);
        }
        catch (Exception)
        {
            // Restoring the count that was read means an unwrap that never ran costs no attempt.
            TryWriteCounter(count);
            return (new UnlockResult(UnlockOutcome.Transient), MigrationOutcome.Failed);
        }

        // A wrong PIN keeps the charge.
        if (key is null)
        {
            return (new UnlockResult(UnlockOutcome.WrongPin), MigrationOutcome.Failed);
        }

        try
        {
            _counter.Reset();
        }
        catch (Exception)
        {
            // The key is needed now. A count left standing only costs the user attempts, so a failed reset
            // here weakens nothing.
        }

        // A PIN is in hand, so the key is wrapped under it instead of being held for registration.
        var outcome = Complete(key, pin, temporaryPinMode: false, biometricEnabled);
        return (new UnlockResult(UnlockOutcome.Unlocked, key), outcome);
    }

    /// <summary>Writes the wrap entry the unlocked key needs, then removes the store it came from.</summary>
    private MigrationOutcome Complete(byte[] masterKey, ReadOnlySpan<byte> pin, bool temporaryPinMode,
        bool biometricEnabled)
    {
        var setOutcome = temporaryPinMode
            ? _service.HoldForRegistration(masterKey)
            : _service.SetPin(masterKey, pin, false);
        if (setOutcome != HardwareOutcome.Success)
            return MigrationOutcome.Failed;

        // Biometric unlock is only enabled when asked for, and never for a registration hold.
        var biometricOutcome = HardwareOutcome.Success;
        // EnableBiometric throws without a PIN wrap, and a registration hold writes none.
        if (!temporaryPinMode && biometricEnabled)
            biometricOutcome = _service.EnableBiometric(masterKey);

        // This is reached only after the new entry is written. A biometric failure alone does not
        // keep the legacy store, because the PIN wrap already unlocks the key.
        TryDeleteLegacy();

        return biometricOutcome == HardwareOutcome.Success
            ? MigrationOutcome.Migrated
            : MigrationOutcome.MigratedWithoutBiometric;
    }

    private void TryDeleteLegacy()
    {
        try
        {
            _legacy.DeleteAll();
        }
        catch (Exception)
        {
            // What remains is harmless, and the next start finds the wrap entry and finishes the job.
        }
    }

    private void TryDeleteStoredPin()
    {
        try
        {
            _legacy.DeleteStoredPin();
        }
        catch (Exception)
        {
            // A stale reading is the same answer next start; the key being unreadable now is no reason to
            // refuse to start.
        }
    }

    private void TryWriteCounter(int value)
    {
        try
        {
            _counter.Write(value);
        }
        catch (Exception)
        {
            // The attempt still returns an answer; the count is left for the next attempt to overwrite.
        }
    }
}

/// <summary>
/// The outcome of a migration at start, with the master key when it was unlocked.
/// </summary>
public sealed record MigrationResult(MigrationOutcome Outcome, byte[]? MasterKey = null);
