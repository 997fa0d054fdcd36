using System.Security.Cryptography;

namespace CyneZa.MasterKey;

/// <summary>Creates, unlocks, retires and re-wraps the master key.</summary>
public sealed class MasterKeyService
{
    private readonly IMasterKeyHardware _hardware;
    private readonly IWrapEntryStore _store;
    private readonly IAttemptCounter _counter;
    /// <summary>
    /// One permit serialises every read-modify-write of the wrap entry and the attempt counter.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public MasterKeyService(IMasterKeyHardware hardware, IWrapEntryStore store, IAttemptCounter counter)
    {
        _hardware = hardware;
        _store = store;
        _counter = counter;
    }

    /// <summary>Tries the PIN against the stored wrap; every caller-driven attempt counts.</summary>
    public UnlockResult UnlockWithPin(ReadOnlySpan<byte> pin)
    {
        _gate.Wait();
        try
        {
            var (entry, failure) = LoadEntry();
            if (failure is not null)
                return new UnlockResult(failure.Value);

            if (entry?.Pin is not { } wrap)
                return new UnlockResult(UnlockOutcome.DataCorrupt);

            int count;
            try
            {
                // The attempt is charged before the unwrap, so one interrupted inside the hardware
                // still counts. A counter that cannot be read or written blocks the attempt
                // instead of letting it run uncounted.
                count = _counter.Read();
                _counter.Write(count + 1);
            }
            catch (Exception)
            {
                return new UnlockResult(UnlockOutcome.Transient);
            }

            var result = PinWrap.Unwrap(_hardware, wrap, pin);
            if (result.Outcome == UnlockOutcome.Unlocked)
            {
                TryResetCounter();
                // Leftover aliases are cleared only after a successful unlock.
                DeleteUnnamedKeys();
            }
            else if (result.Outcome != UnlockOutcome.WrongPin)
            {
                // Not verified-wrong means the attempt never ran; the attacker gets no add either.
                TryRestoreCounter(count);
            }

            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<UnlockResult> UnlockWithBiometricAsync(CancellationToken cancellationToken)
    {
        var (entry, failure) = LoadEntry();
        if (failure is not null)
            return new UnlockResult(failure.Value);

        if (entry?.Biometric is not { } wrap)
            return new UnlockResult(UnlockOutcome.KeyMissing);

        // The biometric prompt is awaited outside the gate, so a pending prompt blocks neither PIN
        // attempts nor writes.
        var unwrapped = await _hardware.UnwrapBiometricAsync(wrap, cancellationToken).ConfigureAwait(false);
        if (!unwrapped.IsSuccess)
            return UnlockResult.From(unwrapped.Outcome);

        // Once the key is unwrapped, the counter reset and cleanup run even if the caller has
        // cancelled.
        await _gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            TryResetCounter();
            DeleteUnnamedKeys();
        }
        finally
        {
            _gate.Release();
        }

        return new UnlockResult(UnlockOutcome.Unlocked, unwrapped.Value);
    }

    /// <summary>
    /// Unlocks a registration hold. No unlock attempt is made, so neither biometric approval nor the PIN
    /// counter governs this path.
    /// </summary>
    public UnlockResult UnwrapRegistrationHold()
    {
        _gate.Wait();
        try
        {
            var (entry, failure) = LoadEntry();
            if (failure is not null)
                return new UnlockResult(failure.Value);

            if (entry?.RegistrationHold is not { } wrap)
                return new UnlockResult(UnlockOutcome.KeyMissing);

            var unwrapped = _hardware.UnwrapRegistrationHold(wrap);
            if (!unwrapped.IsSuccess)
                return UnlockResult.From(unwrapped.Outcome);

            DeleteUnnamedKeys();
            return new UnlockResult(UnlockOutcome.Unlocked, unwrapped.Value);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Installs the registration hold for a freshly generated key before any PIN exists. Applies only to an
    /// installation with no wrap entry at all.
    /// </summary>
    public HardwareOutcome HoldForRegistration(ReadOnlySpan<byte> masterKey)
    {
        _gate.Wait();
        try
        {
            var (entry, failure) = LoadEntry();
            // Any load failure, corrupt data included, is reported as Transient.
            if (failure is not null)
                return HardwareOutcome.Transient;

            if (entry is not null)
                throw new InvalidOperationException("A wrap entry exists; a registration hold is only for an installation without one");

            // The key is copied so it can be handed over as an array and wiped in the finally.
            var key = masterKey.ToArray();
            try
            {
                var created = _hardware.CreateRegistrationHold(key);
                if (!created.IsSuccess)
                    return created.Outcome;

                var fresh = new WrapEntry { RegistrationHold = created.Value };
                return TryWrite(fresh) ? HardwareOutcome.Success : HardwareOutcome.Transient;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(key);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Wraps <paramref name="masterKey"/> under a new PIN and writes the entry. Optionally releases a
    /// registration hold in the same write, so registration completes once and for all.
    /// </summary>
    public HardwareOutcome SetPin(ReadOnlySpan<byte> masterKey, ReadOnlySpan<byte> pin,
        bool releaseRegistrationHold)
    {
        _gate.Wait();
        try
        {
            var (existing, failure) = LoadEntry();
            if (failure is not null)
                return HardwareOutcome.Transient;

            var entry = existing ?? new WrapEntry();

            // The order is create key, calibrate, wrap, verify, write entry, then delete old keys.
            // Until the write, nothing names the new key, so every failure before it discards the
            // key.
            var created = _hardware.CreatePinKey();
            if (!created.IsSuccess)
                return created.Outcome;

            var pinKey = created.Value;
            var calibrated = ChainCalibration.Calibrate(_hardware, pinKey);
            if (!calibrated.IsSuccess)
                return Discard(pinKey.Alias, calibrated.Outcome);

            var wrapped = PinWrap.Create(_hardware, pinKey, calibrated.Value, pin, masterKey);
            if (!wrapped.IsSuccess)
                return Discard(pinKey.Alias, wrapped.Outcome);

            // Verify the wrap round-trips before the entry points at it; a key that cannot wrap is not worth
            // a PIN.
            var verify = PinWrap.Unwrap(_hardware, wrapped.Value, pin);
            // The recovered key is compared in fixed time and wiped whatever the result.
            bool verified = verify.Outcome == UnlockOutcome.Unlocked
                            && CryptographicOperations.FixedTimeEquals(verify.MasterKey!, masterKey);
            if (verify.MasterKey is not null)
                CryptographicOperations.ZeroMemory(verify.MasterKey);

            // A fresh wrap that refuses the PIN it was made with has no matching HardwareOutcome,
            // so it reports Transient.
            if (!verified)
                return Discard(pinKey.Alias, ToHardwareOutcome(verify.Outcome));

            // A biometric wrap of the same key stays valid and is left in place.
            var updated = entry with
            {
                Pin = wrapped.Value,
                RegistrationHold = releaseRegistrationHold ? null : entry.RegistrationHold,
            };

            // Old keys are deleted only after the write succeeds, so a failed write leaves the
            // previous entry naming keys that still exist.
            if (!TryWrite(updated))
                return HardwareOutcome.Transient;

            // The alias check keeps the key just written from being deleted if the hardware
            // returns the same alias.
            if (entry.Pin is { } oldPin && oldPin.KeyAlias != pinKey.Alias)
                _hardware.DeleteKey(oldPin.KeyAlias);

            if (releaseRegistrationHold && entry.RegistrationHold is { } hold)
                _hardware.DeleteKey(hold.Alias);

            return HardwareOutcome.Success;
        }
        finally
        {
            _gate.Release();
        }
    }

    public HardwareOutcome EnableBiometric(ReadOnlySpan<byte> masterKey)
    {
        _gate.Wait();
        try
        {
            var (entry, failure) = LoadEntry();
            if (failure is not null)
                return HardwareOutcome.Transient;

            // A biometric wrap is only added beside a PIN wrap.
            if (entry?.Pin is null)
                throw new InvalidOperationException("Biometric unlock needs a PIN wrap");

            var key = masterKey.ToArray();
            try
            {
                var created = _hardware.CreateBiometricWrap(key);
                if (!created.IsSuccess)
                    return created.Outcome;

                var wrap = created.Value;
                if (!TryWrite(entry with { Biometric = wrap }))
                    return HardwareOutcome.Transient;

                if (entry.Biometric is { } old && old.Alias != wrap.Alias)
                    _hardware.DeleteKey(old.Alias);

                return HardwareOutcome.Success;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(key);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Removes the biometric wrap and its record.</summary>
    public HardwareOutcome DisableBiometric()
    {
        _gate.Wait();
        try
        {
            var (entry, failure) = LoadEntry();
            if (failure is not null)
                return HardwareOutcome.Transient;

            // With nothing to remove the call still succeeds, so calling it again is harmless.
            if (entry?.Biometric is not { } wrap)
                return HardwareOutcome.Success;

            // The entry drops the wrap before its key is deleted, so the entry never names a
            // deleted key.
            if (!TryWrite(entry with { Biometric = null }))
                return HardwareOutcome.Transient;

            _hardware.DeleteKey(wrap.Alias);
            return HardwareOutcome.Success;
        }
        finally
        {
            _gate.Release();
        }
    }

    private (WrapEntry? Entry, UnlockOutcome? Failure) LoadEntry()
    {
        string? text;
        try
        {
            text = _store.Read();
        }
        catch (Exception)
        {
            return (null, UnlockOutcome.Transient);
        }

        // No text means no installation, not corrupt data, so both values come back null.
        if (text is null)
            return (null, null);

        var entry = WrapEntry.Parse(text);
        // Text that cannot be parsed is DataCorrupt, kept apart from a store that could not be
        // read.
        return entry is null ? (null, UnlockOutcome.DataCorrupt) : (entry, null);
    }

    private bool TryWrite(WrapEntry entry)
    {
        try
        {
            _store.Write(entry.Serialize());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Removes master key aliases the entry does not name: output of an interrupted write. When the entry or
    /// the key list cannot be read, nothing is removed, because that is no evidence an alias is unreferenced.
    /// </summary>
    private void DeleteUnnamedKeys()
    {
        // Every caller already holds the gate, so the entry cannot change between this read and
        // the deletions.
        var (entry, failure) = LoadEntry();
        if (failure is not null || entry is null)
            return;

        var listed = _hardware.ListKeys();
        if (!listed.IsSuccess)
            return;

        var referenced = entry.KeyAliases.ToHashSet(StringComparer.Ordinal);
        foreach (var alias in listed.Value)
        {
            // Only aliases that IsMasterKeyAlias accepts are touched, and names are compared
            // ordinally.
            if (MasterKeyAliases.IsMasterKeyAlias(alias) && !referenced.Contains(alias))
                _hardware.DeleteKey(alias);
        }
    }

    private HardwareOutcome Discard(string alias, HardwareOutcome outcome)
    {
        _hardware.DeleteKey(alias);
        return outcome;
    }

    private void TryResetCounter()
    {
        try
        {
            _counter.Reset();
        }
        catch (Exception)
        {
            // A count that survives to be read again is the safe state.
        }
    }

    private void TryRestoreCounter(int value)
    {
        try
        {
            _counter.Write(value);
        }
        catch (Exception)
        {
            // The count already holds a number at least as large as the one read.
        }
    }

    private static HardwareOutcome ToHardwareOutcome(UnlockOutcome outcome) => outcome switch
    {
        UnlockOutcome.KeyMissing => HardwareOutcome.KeyMissing,
        UnlockOutcome.KeyInvalidated => HardwareOutcome.KeyInvalidated,
        UnlockOutcome.Cancelled => HardwareOutcome.Cancelled,
        _ => HardwareOutcome.Transient,
    };
}
