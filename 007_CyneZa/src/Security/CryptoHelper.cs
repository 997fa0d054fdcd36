/*
 * Holds one process-wide master key and sends every encrypt and decrypt call through the Valvavan
 * SDK's AEAD routines, each with a fresh copy of that key. Initialize stores the key as Base64
 * text inside a SecureString. Each operation calls CopyMasterKey, which converts it back to bytes
 * under _keyLock, so calls made before Initialize or after Deinitialize throw
 * CryptographicException. The string overloads add UTF-8 and Base64 steps on top of the byte
 * operations. The String, ByteArray and Uint helpers also map empty input to fixed results without
 * touching the key.
 */
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Valvavan.SDK.Communication.Security;

namespace CyneZa.Security
{
    class CryptoHelper
    {
        /// <summary>
        /// Starts as an empty SecureString, so IsInitialized reads false until Initialize runs; the
        /// instance is only ever replaced and disposed, never edited in place.
        /// </summary>
        static SecureString _masterPassword = new SecureString();
        /// <summary>
        /// Guards both the swaps and the reads, so CopyMasterKey never reads an instance that a
        /// concurrent Initialize or Deinitialize is disposing.
        /// </summary>
        static readonly object _keyLock = new object();
        internal static bool IsInitialized { get { lock (_keyLock) return _masterPassword != null && _masterPassword.Length != 0; } }

        internal static void Initialize(byte[] masterKey)
        {
            // SecureString holds characters, so the raw key bytes are stored as Base64 text, for
            // example {0xFF, 0x00} becomes "/wA="; ConvertSecureStringToBytes reverses this.
            string masterKeyString = Convert.ToBase64String(masterKey);

            SecureString password = new NetworkCredential(string.Empty, masterKeyString).SecurePassword;

            lock (_keyLock)
            {
                // Swaps in the new key before disposing the old one, so a repeated Initialize
                // replaces the previous key rather than leaking it.
                var exchanged = Interlocked.Exchange(ref _masterPassword, password);
                exchanged?.Dispose(); // dispose no longer-referenced instance
            }
        }

        internal static byte[] CopyMasterKey()
        {
            lock (_keyLock)
            {
                return ConvertSecureStringToBytes(_masterPassword);
            }
        }

        internal static void Deinitialize()
        {
            lock (_keyLock)
            {
                // Resets to an empty instance rather than null, so IsInitialized turns false and
                // any later operation fails in ConvertSecureStringToBytes.
                var exchanged = Interlocked.Exchange(ref _masterPassword, new SecureString());
                exchanged?.Dispose();
            }
        }

        /// <summary>
        /// A TimeoutException from the key copy or the SDK call is rethrown as the same
        /// not-initialized CryptographicException that an uninitialized key produces.
        /// </summary>
        internal static byte[] Encrypt(byte[] data)
        {
            try
            {
                byte[] masterKey = CopyMasterKey();
                return Valvavan.SDK.Communication.Security.CryptoHelper.Encrypt(data, masterKey, CryptoKeyType.AEAD);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        /// <summary>
        /// The output is Base64 of the ciphertext, so it can be stored as text; Decrypt(string) is
        /// the exact inverse.
        /// </summary>
        internal static string Encrypt(string plainText)
        {
            byte[] encryptedData = Encrypt(Encoding.UTF8.GetBytes(plainText));
            return System.Convert.ToBase64String(encryptedData);
        }

        internal static void EncryptToFile(byte[] data, string fileNamePath)
        {
            try
            {
                byte[] masterKey = CopyMasterKey();
                Valvavan.SDK.Communication.Security.CryptoHelper.EncryptToFile(data, fileNamePath, masterKey, CryptoKeyType.AEAD);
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
                byte[] masterKey = CopyMasterKey();
                return Valvavan.SDK.Communication.Security.CryptoHelper.Decrypt(encryptedData, masterKey, CryptoKeyType.AEAD);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        internal static string Decrypt(string encryptedText)
        {
            // Input that is not valid Base64 fails here with a FormatException before any key is
            // used.
            byte[] decryptedData = Decrypt(System.Convert.FromBase64String(encryptedText));
            return Encoding.UTF8.GetString(decryptedData);
        }

        internal static byte[] DecryptFromFile(string fileNamePath)
        {
            try
            {
                byte[] masterKey = CopyMasterKey();
                return Valvavan.SDK.Communication.Security.CryptoHelper.DecryptFromFile(fileNamePath, masterKey, CryptoKeyType.AEAD);
            }
            catch (TimeoutException)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
        }

        static byte[] ConvertSecureStringToBytes(SecureString secureString)
        {
            // This check is what turns use before Initialize or after Deinitialize into an
            // exception.
            if (secureString == null || secureString.Length == 0)
            {
                throw new CryptographicException("Cryptographic operation cannot be performed if it hasn't been initialized");
            }
            string convertInsecure = new NetworkCredential(string.Empty, secureString).Password;

            return System.Convert.FromBase64String(convertInsecure);
        }

        /// <summary>
        /// Encrypts a string value
        /// </summary>
        internal static string EncryptString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return Encrypt(value);
        }

        /// <summary>
        /// Decrypts a string value
        /// </summary>
        internal static string DecryptString(string encryptedValue)
        {
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return string.Empty;
            }

            return Decrypt(encryptedValue);
        }

        /// <summary>
        /// Encrypts a byte array
        /// </summary>
        internal static string EncryptByteArray(byte[] value)
        {
            // Null and empty input both give "", but DecryptByteArray("") returns null, so an
            // empty array comes back as null rather than as a zero-length array.
            if (value == null || value.Length == 0)
            {
                return string.Empty;
            }

            // Convert the byte array to a base64 string first
            string base64String = System.Convert.ToBase64String(value);

            // Then encrypt the base64 string
            return Encrypt(base64String);
        }

        /// <summary>
        /// Decrypts a byte array
        /// </summary>
        internal static byte[] DecryptByteArray(string encryptedValue)
        {
            // The value is decoded twice: Decrypt(string) strips the outer Base64 and UTF-8
            // layers, then FromBase64String strips the inner Base64 added in EncryptByteArray.
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return null;
            }

            // Decrypt to get the base64 string
            string base64String = Decrypt(encryptedValue);

            // Convert the base64 string back to a byte array
            return System.Convert.FromBase64String(base64String);
        }


        /// <summary>
        /// Has no empty shortcut, so 0 is encrypted as the text "0", while DecryptUint also maps a
        /// missing value to 0.
        /// </summary>
        internal static string EncryptUint(uint value)
        {
            string valueAsString = value.ToString();
            return Encrypt(valueAsString);
        }

        internal static uint DecryptUint(string encryptedValue)
        {
            if (string.IsNullOrEmpty(encryptedValue))
            {
                return 0; // Defaults to zero when not set
            }

            string valueAsString = Decrypt(encryptedValue);
            // Parses the decrypted decimal text, so "42" returns 42; text that is not a valid uint
            // throws here.
            return uint.Parse(valueAsString);
        }
    }
}
