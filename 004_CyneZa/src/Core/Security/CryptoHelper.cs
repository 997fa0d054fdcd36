/*
 * Keeps one process-wide master key and uses it to encrypt and decrypt bytes, Base64 strings and
 * files through the SDK crypto helper. Initialize loads that key first. It reads the stored key
 * and decrypts it with a PBKDF2 key derived from the PIN, or, if nothing is stored, generates a
 * random key and stores it wrapped under the PIN. The key is held in a SecureString as Base64 text
 * and turned back into bytes on every call. UpdateSecurePassword wraps the same key again under a
 * new PIN, so data encrypted earlier can still be decrypted.
 */
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.Security;
using CyneZa.Core.Utils;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using SdkCryptoHelper = Valvavan.SDK.Communication.Security.CryptoHelper;

namespace CyneZa.Core.Security
{
    public class CryptoHelper
    {
        /// <summary>
        /// Length of the random PBKDF2 salt. The salt is stored in front of the wrapped master key,
        /// and reading splits it off again at this same length.
        /// </summary>
        private const int SALT_LENGTH = 64;

        /// <summary>
        /// Starts empty, so until Initialize runs, ConvertSecureStringToBytes returns an empty byte
        /// array as the key.
        /// </summary>
        private static SecureString _masterPassword = new SecureString();

        /// <summary>
        /// Initialization. Creation or reading of master password
        /// </summary>
        public static async Task Initialize(byte[] pin)
        {
            // Either decrypts the stored key with the PIN or creates and stores a new one; the
            // previous in-memory key is replaced only after this returns.
            var masterPassword = await GetMasterPassword(pin);

            // Kept Base64-encoded because a SecureString holds text; ConvertSecureStringToBytes
            // reverses the encoding.
            _masterPassword = new NetworkCredential("", Convert.ToBase64String(masterPassword)).SecurePassword;
        }

        #region Byte Array

        public static byte[] Encrypt(byte[] data)
        {
            // A TimeoutException from this block is rethrown as a CryptographicException with an
            // uninitialized-state message; any other exception passes through unchanged.
            try
            {
                byte[] password = ConvertSecureStringToBytes(_masterPassword);

                return SdkCryptoHelper.Encrypt(data, password, CryptoKeyType.Client);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        public static string Encrypt(string plainText)
        {
            // The text is UTF-8 encoded before encryption and the cipher bytes come back as
            // Base64, which is the format Decrypt(string) expects.
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plainText)));
        }

        public static void EncryptToFile(byte[] data, string fileNamePath)
        {
            try
            {
                byte[] password = ConvertSecureStringToBytes(_masterPassword);
                SdkCryptoHelper.EncryptToFile(data, fileNamePath, password, CryptoKeyType.Client);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        public static byte[] Decrypt(byte[] encryptedData)
        {
            try
            {
                byte[] password = ConvertSecureStringToBytes(_masterPassword);
                return SdkCryptoHelper.Decrypt(encryptedData, password, CryptoKeyType.Client);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        public static string Decrypt(string encryptedText)
        {
            // Reverses Encrypt(string): Base64 decode, decrypt, then UTF-8 decode. Input that is
            // not valid Base64 throws FormatException before any decryption happens.
            var decryptedBytes = Decrypt(Convert.FromBase64String(encryptedText));

            return Encoding.UTF8.GetString(decryptedBytes);
        }

        public static byte[] DecryptFromFile(string fileNamePath)
        {
            try
            {
                byte[] password = ConvertSecureStringToBytes(_masterPassword);
                return SdkCryptoHelper.DecryptFromFile(fileNamePath, password, CryptoKeyType.Client);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        #endregion

        public static async Task UpdateSecurePassword(string newPin)
        {
            // A null or empty PIN is rejected before any work is done, so the stored entry stays
            // as it was.
            if (string.IsNullOrEmpty(newPin))
            {
                throw new Exception("Secure password can only be updated after changing the PIN");
            }

            var newPinBytes = Encoding.UTF8.GetBytes(newPin);
            var salt = CryptoUtils.CreateRandomSalt(SALT_LENGTH);
            var passwordHash = CryptoUtils.GetPbkdf2Bytes(newPinBytes, salt, iterations: 10000, outputBytes: 32);
            // Wraps the current in-memory master key, not a new one, under a key derived from the
            // new PIN. It uses a fresh 64-byte salt, 10000 iterations and 32 output bytes, the
            // same parameters GetMasterPassword uses to unwrap it.
            var encryptedMasterPassword = SdkCryptoHelper.Encrypt(ConvertSecureStringToBytes(_masterPassword), passwordHash, CryptoKeyType.Client);

            // Stored layout is the salt followed by the ciphertext, for example 64 salt bytes then
            // 48 cipher bytes, all Base64-encoded; GetMasterPassword splits this at SALT_LENGTH.
            var encryptedMasterPasswordBase64 = Convert.ToBase64String(salt.Concat(encryptedMasterPassword).ToArray());
            // Overwrites the entry written by CreateMasterPassword or by an earlier update.
            await SharedSecureStorage.SetAsync(Defines.ENCRYPTED_PASSWORD_KEY, encryptedMasterPasswordBase64);
        }

        /// <summary>
        /// Create random master password when installing app
        /// </summary>
        /// <param name="pin">PIN code from log in. default as a temp password</param>
        /// <returns>Master password for encryption</returns>
        private static async Task<byte[]> CreateMasterPassword(byte[] pin)
        {
            using var aes = Aes.Create();
            aes.GenerateIV();
            aes.GenerateKey();
            // The random key bytes that Aes generates become the master key material.
            byte[] password = aes.Key;

            // Generate encrypted password (salt + key)
            var salt = CryptoUtils.CreateRandomSalt(SALT_LENGTH);
            // Same salt length, iteration count and output size as the unwrap in
            // GetMasterPassword; any change here must be matched there, or stored keys can no
            // longer be read.
            var passwordHash = CryptoUtils.GetPbkdf2Bytes(pin, salt, iterations: 10000, outputBytes: 32);
            var encryptedMasterPassword = SdkCryptoHelper.Encrypt(password, passwordHash, CryptoKeyType.Client);

            var encryptedMasterPasswordBase64 = Convert.ToBase64String(salt.Concat(encryptedMasterPassword).ToArray());
            await SharedSecureStorage.SetAsync(Defines.ENCRYPTED_PASSWORD_KEY, encryptedMasterPasswordBase64);

            // Returns the plain key so Initialize can use it without reading storage a second
            // time.
            return password;
        }

        /// <summary>
        /// Read master password from secure storage
        /// </summary>
        /// <param name="pin">PIN code used to decrypt the stored master password</param>
        /// <returns>Master password for encryption</returns>
        private static async Task<byte[]> GetMasterPassword(byte[] pin)
        {
            byte[] masterPassword;

            // A missing or empty entry is treated as a first run.
            var encryptedMasterPassword = await SharedSecureStorage.GetAsync(Defines.ENCRYPTED_PASSWORD_KEY);

            if (string.IsNullOrEmpty(encryptedMasterPassword))
            {
                // On a first run, the PIN passed in becomes the one that wraps the new key.
                masterPassword = await CreateMasterPassword(pin);
            }
            else // Read from secure storage and decrypt with the PIN
            {
                var encryptedMasterPasswordArr = Convert.FromBase64String(encryptedMasterPassword);
                var saltArr = new byte[SALT_LENGTH];
                // The first 64 decoded bytes are the salt. If the decoded data is shorter than 64
                // bytes, this Array.Copy throws.
                Array.Copy(encryptedMasterPasswordArr, saltArr, saltArr.Length);
                // The rest is the ciphertext; for example, 112 decoded bytes leave 48 bytes of
                // ciphertext.
                var encryptedPasswordArr = new byte[encryptedMasterPasswordArr.Length - saltArr.Length];
                Array.Copy(encryptedMasterPasswordArr, saltArr.Length, encryptedPasswordArr, 0, encryptedPasswordArr.Length);

                var passwordHash = CryptoUtils.GetPbkdf2Bytes(pin, saltArr, iterations: 10000, outputBytes: 32);

                // Any failure raised here for a key derived from a different PIN comes from the
                // SDK; EncryptionService catches the SDK's invalid-password error and returns
                // false.
                masterPassword = SdkCryptoHelper.Decrypt(encryptedPasswordArr, passwordHash, CryptoKeyType.Client);
            }

            return masterPassword;
        }

        /// <summary>
        /// Convert SecureString to Byte[]
        /// </summary>
        /// <param name="secureString">String to convert</param>
        /// <returns>Byte[]</returns>
        private static byte[] ConvertSecureStringToBytes(SecureString secureString)
        {
            // Copies the Base64 text out of the SecureString into a managed string and decodes it;
            // an empty SecureString gives an empty array.
            return Convert.FromBase64String(new NetworkCredential("", secureString).Password);
        }
    }
}
