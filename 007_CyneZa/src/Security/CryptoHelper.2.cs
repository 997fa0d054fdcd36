/*
 * Keeps a randomly generated master key in memory and uses it to encrypt and decrypt bytes,
 * strings, files and small values through the core CryptoHelper with CryptoKeyType.O365.
 * Initialize must run first: it reads the PIN-wrapped key from SecureStorage, or creates and
 * stores one on first use, and holds it as Base64 text in a SecureString. Every operation reads
 * that SecureString through ConvertSecureStringToBytes, which throws CryptographicException when
 * it is empty. UpdateSecurePassword rewraps the same key under a new PIN, so data encrypted
 * earlier stays readable.
 */
using Valvavan.SDK.Communication.Security;
using Microsoft.Maui.Storage;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using CryptoHelperCore = Valvavan.SDK.Communication.Security.CryptoHelper;

namespace CyneZa.Security
{
    internal class CryptoHelper
    {
        /// <summary>
        /// Number of random salt bytes placed at the front of the stored wrapped key;
        /// GetMasterPassword relies on this fixed length to split the salt from the ciphertext.
        /// </summary>
        const int SALT_LENGTH = 64;

        /// <summary>
        /// Holds the master key as Base64 text and starts empty, so IsInitialized is false until
        /// Initialize succeeds; it is replaced as a whole through Interlocked.Exchange, never
        /// edited in place.
        /// </summary>
        static SecureString _masterPassword = new SecureString();
        internal static bool IsInitialized => _masterPassword != null && _masterPassword.Length > 0;

        internal static async Task Initialize(byte[] pin)
        {
            var masterPassword = await GetMasterPassword(pin);

            var newsecurePassword = new NetworkCredential("", Convert.ToBase64String(masterPassword)).SecurePassword;
            // Swaps in the new value atomically, so concurrent readers see either the old key or
            // the new one, and then disposes the replaced instance.
            var oldSecurePasword = System.Threading.Interlocked.Exchange(ref _masterPassword, newsecurePassword);
            oldSecurePasword?.Dispose();
        }

        internal static void Deinitialize()
        {
            // An empty SecureString rather than null keeps IsInitialized false and makes later
            // operations throw CryptographicException from ConvertSecureStringToBytes.
            var oldSecurePasword = System.Threading.Interlocked.Exchange(ref _masterPassword, new SecureString());
            oldSecurePasword?.Dispose();
        }

        internal static byte[] Encrypt(byte[] data)
        {
            try
            {
                var masterPassword = ConvertSecureStringToBytes(_masterPassword);
                // A TimeoutException from the core call is surfaced as the same
                // CryptographicException that an uninitialized state produces.
                return CryptoHelperCore.Encrypt(data, masterPassword, CryptoKeyType.O365);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        internal static string Encrypt(string plainText)
        {
            // The result is Base64 so it can be stored as text; Decrypt(string) reverses both
            // steps.
            var result = Encrypt(Encoding.UTF8.GetBytes(plainText));
            return Convert.ToBase64String(result);
        }

        internal static void EncryptToFile(byte[] data, string fileNamePath)
        {
            try
            {
                var masterPassword = ConvertSecureStringToBytes(_masterPassword);
                CryptoHelperCore.EncryptToFile(data, fileNamePath, masterPassword, CryptoKeyType.O365);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        internal static byte[] Decrypt(byte[] encryptedData)
        {
            try
            {
                var masterPassword = ConvertSecureStringToBytes(_masterPassword);
                return CryptoHelperCore.Decrypt(encryptedData, masterPassword, CryptoKeyType.O365);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        internal static string Decrypt(string encryptedText)
        {
            var result = Decrypt(Convert.FromBase64String(encryptedText));
            return Encoding.UTF8.GetString(result);
        }

        internal static byte[] DecryptFromFile(string fileNamePath)
        {
            try
            {
                var masterPassword = ConvertSecureStringToBytes(_masterPassword);
                var result = CryptoHelperCore.DecryptFromFile(fileNamePath, masterPassword, CryptoKeyType.O365);
                return result;
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        /// <summary>
        /// Requires an initialized key, because the current master key is read from memory. A fresh
        /// salt is drawn, so the stored value changes even when the PIN stays the same.
        /// </summary>
        internal static async Task UpdateSecurePassword(string newPin)
        {
            if (string.IsNullOrEmpty(newPin))
            {
                throw new Exception("Secure password can only be updated after changing the PIN");
            }

            var pinBytes = Encoding.UTF8.GetBytes(newPin);
            var salt = CryptoUtils.CreateRandomSalt(SALT_LENGTH);
            var key = CryptoUtils.GetPbkdf2Bytes(pinBytes, salt, 10000, 32);

            var password = ConvertSecureStringToBytes(_masterPassword);
            var encryptedPassword = CryptoHelperCore.Encrypt(password, key, CryptoKeyType.O365);

            // The stored layout is salt followed by ciphertext, matching what CreateMasterPassword
            // writes and GetMasterPassword splits.
            var encryptedData = salt.Concat(encryptedPassword).ToArray();
            var encryptedDataStr = Convert.ToBase64String(encryptedData);
            await SecureStorage.SetAsync(Defines.ENCRYPTED_PASSWORD_KEY, encryptedDataStr);
        }
        private static async Task<byte[]> CreateMasterPassword(byte[] pin)
        {
            // The generated AES key becomes the master password; it is returned to the caller, and
            // only its PIN-encrypted form is persisted.
            using var aes = Aes.Create();

            aes.GenerateIV();
            aes.GenerateKey();
            var password = aes.Key;

            var salt = CryptoUtils.CreateRandomSalt(SALT_LENGTH);
            // The derivation arguments (10000 and 32) must match those in GetMasterPassword and
            // UpdateSecurePassword, or the stored key cannot be unwrapped.
            var key = CryptoUtils.GetPbkdf2Bytes(pin, salt, 10000, 32);
            var encryptedPassword = CryptoHelperCore.Encrypt(password, key, CryptoKeyType.O365);

            var encryptedData = salt.Concat(encryptedPassword).ToArray();
            var encryptedDataStr = Convert.ToBase64String(encryptedData);
            await SecureStorage.SetAsync(Defines.ENCRYPTED_PASSWORD_KEY, encryptedDataStr);
            return password;
        }

        private static async Task<byte[]> GetMasterPassword(byte[] pin)
        {
            var encryptedDataStr = await SecureStorage.GetAsync(Defines.ENCRYPTED_PASSWORD_KEY);

            // No stored value means first use, so a new master key is created and wrapped under
            // this PIN.
            if (string.IsNullOrEmpty(encryptedDataStr))
            {
                return await CreateMasterPassword(pin);
            }
            else
            {
                var encryptedData = Convert.FromBase64String(encryptedDataStr);

                var salt = new byte[SALT_LENGTH];
                Array.Copy(encryptedData, salt, salt.Length);

                // Example: a decoded value of 112 bytes gives a 64-byte salt and a 48-byte
                // ciphertext.
                var encryptedPassword = new byte[encryptedData.Length - salt.Length];
                Array.Copy(encryptedData, salt.Length, encryptedPassword, 0, encryptedPassword.Length);

                var key = CryptoUtils.GetPbkdf2Bytes(pin, salt, 10000, 32);
                var password = CryptoHelperCore.Decrypt(encryptedPassword, key,  CryptoKeyType.O365);

                return password;
            }
        }

        private static byte[] ConvertSecureStringToBytes(SecureString securePassword)
        {
            if (securePassword == null || securePassword.Length == 0)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
            // Reading Password copies the secret into an ordinary string, which is then decoded
            // from Base64 back into the key bytes.
            var valuePtr = new NetworkCredential("", securePassword).Password; 
            return Convert.FromBase64String(valuePtr);
        }

        #region Quick helpers
        internal static string EncryptString(string value)
        {
            // Empty input maps to empty output without touching the key, so empty values work even
            // before Initialize.
            if (String.IsNullOrEmpty(value))
                return string.Empty;

            return CryptoHelper.Encrypt(value);
        }

        internal static string DecryptString(string encryptedValue)
        {
            if (String.IsNullOrEmpty(encryptedValue))
                return string.Empty;

            return CryptoHelper.Decrypt(encryptedValue);
        }

        internal static string EncryptByteArray(byte[] value)
        {
            if (value == null)
                return string.Empty;

            if(value.Length == 0)
                return string.Empty;

            // Bytes go through Base64 text first, so the stored result is Base64 of the encrypted
            // UTF-8 bytes of that Base64 text.
            var valueString = Convert.ToBase64String(value);
            return CryptoHelper.Encrypt(valueString);
        }

        internal static byte[] DecryptByteArray(string encryptedValue)
        {
            if (String.IsNullOrEmpty(encryptedValue))
                return null;

            var valueString = CryptoHelper.Decrypt(encryptedValue);
            var result = Convert.FromBase64String(valueString);

            return result;
        }

        internal static string EncryptUint(uint value)
        {
            // Example: 42 is encrypted as the text "42". Zero becomes "0", which is not empty, so
            // even zero needs an initialized key.
            var valueString = value.ToString();
            return CryptoHelper.Encrypt(valueString);
        }

        internal static uint DecryptUint(string encryptedValue)
        {
            // Empty input yields 0. A decrypted value that is not a valid uint makes uint.Parse
            // throw.
            if (String.IsNullOrEmpty(encryptedValue))
                return 0;

            var valueString = CryptoHelper.Decrypt(encryptedValue);
            return uint.Parse(valueString);
        }
        #endregion
    }
}
