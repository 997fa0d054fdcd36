/*
 * Reads and clears a master-key wrap kept in MAUI SecureStorage. The wrap is a Base64 blob whose
 * first 64 bytes are a PBKDF2 salt; the rest is AEAD ciphertext under a 32-byte key derived from
 * the PIN with 10,000 iterations. Callers can check HasWrap, fetch a stored PIN with ReadStoredPin
 * and pass it to Unwrap, then remove the entries. Every storage read blocks synchronously on
 * GetAsync.
 */
using System;
using System.Security.Cryptography;
using CyneZa.MasterKey;
using Microsoft.Maui.Storage;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.Security;

namespace CyneZa.Security
{
    /// <summary>
    /// One-time read/cleanup access to the legacy SecureStorage wrap written by older builds 
    /// </summary>
    public sealed class LegacyMasterKeyStore : ILegacyMasterKeyStore
    {
        private const int SaltLength = 64;
        private const int Iterations = 10_000;

        public bool HasWrap()
            => !string.IsNullOrEmpty(Get(Defines.ENCRYPTED_PASSWORD_KEY));

        public byte[]? ReadStoredPin()
        {
             // Returns the PIN's UTF-8 bytes, which Unwrap feeds to PBKDF2 unchanged, so a PIN
             // typed elsewhere must be encoded the same way to derive the same key.
             string? pin = Get(Defines.LOGIN_PIN_KEY);
             return string.IsNullOrEmpty(pin) ? null : System.Text.Encoding.UTF8.GetBytes(pin);
        }

        public byte[]? Unwrap(ReadOnlySpan<byte> pin)
        {
            string blob = Get(Defines.ENCRYPTED_PASSWORD_KEY)
                          ?? throw new InvalidOperationException("The earlier wrap is gone");

            byte[] all = Convert.FromBase64String(blob);

            // A decoded blob shorter than 64 bytes makes this slice throw
            // ArgumentOutOfRangeException.
            byte[] salt   = all.AsSpan(0, SaltLength).ToArray(); // the first 64 bytes
            byte[] sealed_= all.AsSpan(SaltLength).ToArray();    // the rest

            byte[] pinBytes = pin.ToArray();                     // PBKDF2 works on bytes and we do NOT want any Unicode-encoding transform
            byte[] kek = CryptoUtils.GetPbkdf2Bytes(pinBytes, salt, Iterations, 32);
            try
            {
                // Only an AuthFailed error, which here means a wrong PIN, is mapped to a null
                // result; any other SDK error propagates to the caller.
                return Valvavan.SDK.Communication.Security.CryptoHelper.Decrypt(sealed_, kek, CryptoKeyType.AEAD);
            }
            catch (ValvavanException ex) when (ex.ErrorCode == ValvavanErrorCode.AuthFailed) // wrong pin
            {
                return null;
            }
            finally 
            {
                // Runs on success, on a wrong PIN and on any other exception, wiping the local PIN
                // copy and the derived key; the caller's span is left untouched.
                CryptographicOperations.ZeroMemory(pinBytes);
                CryptographicOperations.ZeroMemory(kek);
            }
        }

        public void DeleteStoredPin()
            => SecureStorage.Remove(Defines.LOGIN_PIN_KEY);

        public void DeleteAll()
        {
            SecureStorage.Remove(Defines.LOGIN_PIN_KEY);
            SecureStorage.Remove(Defines.ENCRYPTED_PASSWORD_KEY);
        }

        private static string? Get(string key)
            => SecureStorage.GetAsync(key).GetAwaiter().GetResult();
    }
}
