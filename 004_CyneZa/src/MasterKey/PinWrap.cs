/*
 * Seals a 32-byte master key under a key derived from a PIN, and recovers it again. Create and
 * Unwrap both go through DeriveWrapKey. It stretches the PIN with PBKDF2, passes the result
 * through a chain of hardware PinStep calls under the key's alias, and folds both into an AES-256
 * key with HKDF. The record header is the AES-GCM associated data. So the salt, iteration count,
 * steps, alias and nonce must match what was written, or decryption fails. Each derived secret is
 * zeroed in a finally block once it has been used.
 */
using System.Security.Cryptography;

namespace CyneZa.MasterKey;

// The PIN leg of a wrap record.
public static class PinWrap
{
    public const int Iterations  = 10_000;
    public const int MasterKeySize = 32;

    private const int SaltSize          = 32;
    private const int WrapKeySize       = 32;
    private const int TagSize           = 16;

    /// <summary>
    /// This is the HKDF info string. Changing it changes every derived wrap key, so existing
    /// records would then only unwrap as WrongPin.
    /// </summary>
    public static ReadOnlySpan<byte> Domain => "valvavan/mk/pin/v1"u8;

    public static HardwareResult<PinWrapRecord> Create(
        IMasterKeyHardware hardware, PinKey key, int steps,
        ReadOnlySpan<byte> pin, ReadOnlySpan<byte> masterKey)
    {
        if (masterKey.Length != MasterKeySize)
            throw new ArgumentException($"Master key is {masterKey.Length} bytes, expected {MasterKeySize}",
                nameof(masterKey));

        byte[] salt  = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] nonce = RandomNumberGenerator.GetBytes(12);
        // The header is built before any hardware call. A salt outside 16 to 255 bytes, an empty
        // or over-255-byte alias, or a wrong nonce size therefore throws ArgumentException without
        // touching the hardware.
        byte[] header = PinWrapRecord.WriteHeader(salt, Iterations, steps, key.Alias, nonce);

        var wrapKey = DeriveWrapKey(hardware, key.Alias, salt, Iterations, steps, pin);
        if (!wrapKey.IsSuccess)
            return HardwareResult<PinWrapRecord>.Fail(wrapKey.Outcome);

        byte[] k = wrapKey.Value;
        try {
            // The output layout is 32 ciphertext bytes followed by the 16-byte tag, which is the
            // split that Unwrap and PinWrapRecord.SealedSize expect.
            var sealed_ = new byte[MasterKeySize + TagSize];
            using (var gcm = new AesGcm(k, TagSize))
                gcm.Encrypt(nonce, masterKey,
                            sealed_.AsSpan(0, MasterKeySize), sealed_.AsSpan(MasterKeySize), header);

            return HardwareResult<PinWrapRecord>.Ok(new PinWrapRecord {
                Salt       = salt,
                Iterations = Iterations,
                Steps      = steps,
                KeyAlias   = key.Alias,
                Nonce      = nonce,
                Sealed     = sealed_,
            });
        } finally {
            CryptographicOperations.ZeroMemory(k);
        }
    }

    public static UnlockResult Unwrap(IMasterKeyHardware hardware, PinWrapRecord record, ReadOnlySpan<byte> pin)
    {
        var wrapKey = DeriveWrapKey(hardware, record.KeyAlias, record.Salt,
                                    record.Iterations, record.Steps, pin);
        if (!wrapKey.IsSuccess)
            return UnlockResult.From(wrapKey.Outcome);

        byte[] k = wrapKey.Value;
        // On success this array belongs to the caller; only the wrap key is zeroed here.
        var masterKey = new byte[MasterKeySize];
        try {
            using var gcm = new AesGcm(k, TagSize);
            gcm.Decrypt(record.Nonce, record.Sealed.AsSpan(0, MasterKeySize),
                        record.Sealed.AsSpan(MasterKeySize), masterKey, record.GetHeader());
            return new UnlockResult(UnlockOutcome.Unlocked, masterKey);
        }
        catch (AuthenticationTagMismatchException) {
            // A wrong PIN, a tampered record and different salt material all
            // look the same here, and the caller must not be able to tell.
            CryptographicOperations.ZeroMemory(masterKey);
            return new UnlockResult(UnlockOutcome.WrongPin);
        }
        finally {
            CryptographicOperations.ZeroMemory(k);
        }
    }

    private static HardwareResult<byte[]> DeriveWrapKey(
        IMasterKeyHardware hardware, string alias, byte[] salt,
        int iterations, int steps, ReadOnlySpan<byte> pin)
    {
        // The PBKDF2-SHA256 output length is SaltSize, which is 32 bytes.
        byte[] secret = Rfc2898DeriveBytes.Pbkdf2(
            pin, salt, iterations, HashAlgorithmName.SHA256, SaltSize);

        // The chain works on a copy, so secret survives unchanged to be mixed in at the end. With
        // steps of zero the loop never runs, and the material becomes secret twice.
        byte[] seed = (byte[])secret.Clone();
        try {
            for (var i = 0; i < steps; i++) {
                var step = hardware.PinStep(alias, seed);
                if (!step.IsSuccess)
                    return HardwareResult<byte[]>.Fail(step.Outcome);
                // Each hardware output replaces the previous seed, which is wiped first. If a step
                // fails, the outer finally wipes the latest seed and the secret.
                CryptographicOperations.ZeroMemory(seed);
                seed = step.Value;
            }

            var material = new byte[secret.Length + seed.Length];
            secret.CopyTo(material, 0);
            seed.CopyTo(material, secret.Length);
            try {
                // The material is secret followed by the final chain output, 64 bytes when both
                // are 32. HKDF-SHA256 with an empty salt and Domain as info reduces it to a
                // 32-byte key.
                return HardwareResult<byte[]>.Ok(
                    HKDF.DeriveKey(HashAlgorithmName.SHA256, material, WrapKeySize, [], Domain.ToArray()));
            } finally {
                CryptographicOperations.ZeroMemory(material);
            }
        } finally {
            CryptographicOperations.ZeroMemory(secret);
            CryptographicOperations.ZeroMemory(seed);
        }
    }
}
