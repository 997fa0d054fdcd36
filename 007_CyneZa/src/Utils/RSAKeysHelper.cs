using System;
using System.Collections.Generic;
using System.Linq;
#if IOS
using Foundation;
using Security;
#else
using System.Security.Cryptography;
using Microsoft.Maui.Storage;
#endif
using Microsoft.Extensions.Logging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;

namespace CyneZa.Utils
{
    /// <summary>
    /// Keychain-backed RSA keys identified by an application tag that is the UTF-8 bytes of keyId.
    /// Only the private key is looked up, and the public key is derived from it.
    /// </summary>
    public class RSAKeysHelper
    {
        readonly IDiagnosticService _diagnosticService;
        readonly ILogger _logger;

        #region Private methods

#if IOS
        /// <summary>
        /// An existing key with the same tag is removed first, so a lookup by tag finds the new
        /// key. Returns false and logs the reason when creation fails.
        /// </summary>
        bool CreatePrivateKey(string keyId)
        {
            DeleteKeys(keyId);

            _logger.LogInformation("Creating of RSA private key");

            var attributes = CreateRsaParams(keyId);

            SecKey.CreateRandomKey(attributes, out NSError error);

            if (error != null)
            {
                _logger.LogInformation($"Error while private key creation: {error.LocalizedFailureReason}\n{error.LocalizedDescription}");
            }

            return error == null;
        }

        /// <summary>
        /// FromObjectsAndKeys pairs values and keys by index, so both lists must be filled in the
        /// same order.
        /// </summary>
        NSDictionary CreateRsaParams(string keyId)
        {
            IList<NSObject> keyAttributes = new List<NSObject>();
            IList<NSObject> keyValues = new List<NSObject>();

            keyAttributes.Add(IosSecurityConstants.Instance.KSecAttrApplicationTag);
            keyAttributes.Add(IosSecurityConstants.Instance.KSecAttrIsPermanent);
            // Permanent means the key is stored in the keychain. Its accessibility limits use to
            // while the device is unlocked and keeps it on this device.
            keyAttributes.Add(IosSecurityConstants.Instance.KSecAttrAccessible);
            keyValues.Add(NSData.FromString(keyId, NSStringEncoding.UTF8));
            keyValues.Add(NSNumber.FromBoolean(true));
            keyValues.Add(IosSecurityConstants.Instance.KSecAccessibleWhenUnlockedThisDeviceOnly);
            NSDictionary publicPrivateParams = NSDictionary.FromObjectsAndKeys(keyValues.ToArray(), keyAttributes.ToArray());

            // The lists are reused. ToArray already copied the first set into the nested
            // dictionary.
            keyAttributes.Clear();
            keyValues.Clear();
            keyAttributes.Add(IosSecurityConstants.Instance.KSecAttrKeyType);
            keyAttributes.Add(IosSecurityConstants.Instance.KSecAttrKeySize);
            keyAttributes.Add(IosSecurityConstants.Instance.KSecPrivateKeyAttrs);
            keyValues.Add(IosSecurityConstants.Instance.KSecAttrKeyTypeRSA);
            // A 2048-bit key gives 256-byte signatures and 256-byte ciphertexts.
            keyValues.Add(NSNumber.FromInt32(2048));
            keyValues.Add(publicPrivateParams);

            NSDictionary attributes = NSDictionary.FromObjectsAndKeys(keyValues.ToArray(), keyAttributes.ToArray());

            return attributes;
        }

        /// <summary>
        /// Throws CryptographicNativeException when neither the keyId tag nor the fixed fallback
        /// tag matches a non-synchronizable RSA key.
        /// </summary>
        SecKey GetPrivateKey(string keyId)
        {
            var privateKey = SecKeyChain.QueryAsConcreteType(
                new SecRecord(SecKind.Key)
                {
                    ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                    KeyType = SecKeyType.RSA,
                    Synchronizable = false
                },
                out SecStatusCode resultCode);

            // Any non-success code, not just a missing item, triggers the fallback lookup.
            if (resultCode != SecStatusCode.Success)
            {
                privateKey = SecKeyChain.QueryAsConcreteType(
                new SecRecord(SecKind.Key)
                {
                    ApplicationTag = NSData.FromString("ValvavanAuthKey", NSStringEncoding.UTF8),
                    KeyType = SecKeyType.RSA,
                    Synchronizable = false
                },
                out resultCode);

                if (resultCode != SecStatusCode.Success)
                    throw new CryptographicNativeException($"Failed to get private key, code: {resultCode}");
            }
            return privateKey as SecKey;
        }
#else
        // Off iOS the private key is kept as PKCS#8 in SecureStorage under keyId.
        bool CreatePrivateKey(string keyId)
        {
            DeleteKeys(keyId);

            _logger.LogInformation("Creating of RSA private key");

            using var rsa = RSA.Create(2048);
            SecureStorage.SetAsync(keyId, Convert.ToBase64String(rsa.ExportPkcs8PrivateKey())).GetAwaiter().GetResult();
            return true;
        }

        RSA GetPrivateKey(string keyId)
        {
            var storedKey = SecureStorage.GetAsync(keyId).GetAwaiter().GetResult()
                ?? SecureStorage.GetAsync("ValvavanAuthKey").GetAwaiter().GetResult()
                ?? throw new CryptographicNativeException($"Failed to get private key {keyId}");

            var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(storedKey), out _);
            return rsa;
        }
#endif

        #endregion

        #region Public methods

        public RSAKeysHelper(IDiagnosticService diagnosticService, ILogger<RSAKeysHelper> logger)
        {
            _diagnosticService = diagnosticService;
            _logger = logger;
        }

        /// <summary>
        /// PKCS#1 v1.5 with SHA-256 over the whole message. The data is hashed here, so pass the
        /// raw message rather than a digest.
        /// </summary>
        public byte[] SignData(string keyId, byte[] data) // Example data: NSData.FromString(stringData), then data.ToArray() to byte[].
        {
#if IOS
            var privateKey = GetPrivateKey(keyId);
            var signature = privateKey.CreateSignature(SecKeyAlgorithm.RsaSignatureMessagePkcs1v15Sha256, NSData.FromArray(data), out NSError error);
            if (error != null || signature == null)
                throw new CryptographicNativeException($"Failed to sign data: {error?.LocalizedDescription}");
            return signature.ToArray();
#else
            using var privateKey = GetPrivateKey(keyId);
            return privateKey.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
#endif
        }

        /// <summary>
        /// Exports the public key in the keychain's external representation. For RSA this is the
        /// DER-encoded PKCS#1 public key, without an X.509 wrapper.
        /// </summary>
        public byte[] GetPublicKey(string keyId)
        {
#if IOS
            var privateKey = GetPrivateKey(keyId);
            var publicKey = privateKey.GetPublicKey();
            return publicKey.GetExternalRepresentation().ToArray();
#else
            using var privateKey = GetPrivateKey(keyId);
            return privateKey.ExportRSAPublicKey();
#endif
        }

        public string GetBase64PublicKey(string keyId)
        {
            var publicKey = GetPublicKey(keyId);
            return Convert.ToBase64String(publicKey);
        }

        public void CreateKeyPair(string keyId)
        {
            if (!CreatePrivateKey(keyId))
                throw new CryptographicNativeException("Failed to create RSA key pair");
        }

        /// <summary>
        /// Delete client RSA keys
        /// </summary>
        /// <returns>true - success, false - error</returns>
        public bool DeleteKeys(string keyId)
        {
            _logger.LogInformation("Deleting of RSA keys");

#if IOS
            SecRecord record = new SecRecord(SecKind.Key)
            {
                ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                KeyType = SecKeyType.RSA,
                Synchronizable = false
            };

            SecStatusCode result = SecKeyChain.Remove(record);
            if (result != SecStatusCode.Success)
            {
                record = new SecRecord(SecKind.Key)
                {
                    ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                    KeyType = SecKeyType.RSA,
                    Synchronizable = false
                };
                result = SecKeyChain.Remove(record);
            }

            return result == SecStatusCode.Success;
#else
            return SecureStorage.Remove(keyId);
#endif
        }

        /// <summary>
        /// Delete the server encryption key for a specific account
        /// </summary>
        public bool DeleteServerEncryptionKey(string accountId)
        {
            _logger.LogInformation("Deleting the server encryption key of account {AccountId}", accountId);
            try
            {
                return DeleteKeys(GetServerEncryptionKeyId(accountId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete the server encryption key of account {AccountId}", accountId);
                return false;
            }
        }

        /// <summary>
        /// For example, account "42" maps to the key tag "HICEK_42".
        /// </summary>
        internal static string GetServerEncryptionKeyId(string accountId) => $"HICEK_{accountId}";


        /// <summary>
        /// Uses PKCS#1 v1.5 padding. For keys created here the input must be exactly 256 bytes.
        /// Failures throw CryptographicNativeException.
        /// </summary>
        public byte[] DecryptData(string keyId, byte[] encryptedData)
        {
#if IOS
            var privateKey = GetPrivateKey(keyId);
            var decryptedData = privateKey.CreateDecryptedData(SecKeyAlgorithm.RsaEncryptionPkcs1,
                NSData.FromArray(encryptedData), out NSError error);

            if (error != null)
            {
                _logger.LogError($"Error during Decrypting Data: {error.LocalizedDescription}");
                throw new CryptographicNativeException($"Failed to decrypt data: {error.LocalizedDescription}");
            }

            return decryptedData.ToArray();
#else
            using var privateKey = GetPrivateKey(keyId);
            try
            {
                return privateKey.Decrypt(encryptedData, RSAEncryptionPadding.Pkcs1);
            }
            catch (CryptographicException ex)
            {
                _logger.LogError($"Error during Decrypting Data: {ex.Message}");
                throw new CryptographicNativeException($"Failed to decrypt data: {ex.Message}");
            }
#endif
        }

        #endregion
    }
}
