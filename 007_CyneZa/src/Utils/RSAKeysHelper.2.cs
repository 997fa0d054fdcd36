/*
 * Manages 2048-bit RSA keys in the iOS keychain, identified by an application tag made from the
 * UTF-8 bytes of a key id. CreateKeyPair deletes any key with that tag and generates a new
 * permanent key. Signing, decrypting and public key export all look up the private key by tag
 * through GetPrivateKey, which falls back to a fixed tag and throws CryptographicNativeException
 * when neither is found.
 */
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using Foundation;
using Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;

namespace CyneZa.Utils
{
    public class RSAKeysHelper
    {
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<RSAKeysHelper> _logger;
        private bool CreatePrivateKey(string keyId)
        {
            // Deleting first means the new key replaces any earlier key stored under this tag.
            DeleteKeys(keyId);

            _logger.LogInformation("Creating of RSA private key");

            var dics = CreateRsaParams(keyId);
            // The generated key is kept in the keychain because the parameters mark it as
            // permanent; only the error result is checked here.
            SecKey.CreateRandomKey(dics, out var error);

            if (error != null)
                _logger.LogInformation("Error while private key creation: " + error.LocalizedFailureReason + "\n" + error.LocalizedDescription);

            return error == null;
        }
        /// <summary>
        /// Builds the nested attribute dictionary for key generation. The inner dictionary holds
        /// the tag, the permanent flag and the accessible-when-unlocked setting, and the outer one
        /// holds key type RSA, size 2048 and the inner dictionary.
        /// </summary>
        private NSDictionary CreateRsaParams(string keyId)
        {
            IList<object> keys = new List<object>();
            IList<object> values = new List<object>();
            keys.Add(IosSecurityConstants.Instance.KSecAttrApplicationTag);
            keys.Add(IosSecurityConstants.Instance.KSecAttrIsPermanent);
            keys.Add(IosSecurityConstants.Instance.KSecAttrAccessible);
            values.Add(NSData.FromString(keyId, NSStringEncoding.UTF8));
            values.Add(NSNumber.FromBoolean(true));
            values.Add(IosSecurityConstants.Instance.KSecAccessibleWhenUnlocked);
            // FromObjectsAndKeys pairs values and keys by index, so both lists must be filled in
            // the same order.
            NSDictionary privateKeyParams = NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray());
            // The lists are cleared and reused for the outer dictionary; the inner dictionary has
            // already been built from arrays.
            keys.Clear();
            values.Clear();
            keys.Add(IosSecurityConstants.Instance.KSecAttrKeyType);
            keys.Add(IosSecurityConstants.Instance.KSecAttrKeySize);
            keys.Add(IosSecurityConstants.Instance.KSecPrivateKeyAttrs);
            values.Add(IosSecurityConstants.Instance.KSecAttrKeyTypeRSA);
            values.Add(NSNumber.FromInt32(2048));
            values.Add(privateKeyParams);
            return NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray());
        }
        private SecKey GetPrivateKey(string keyId)
        {
            // Looks up a non-synchronizable RSA key by the tag built from keyId.
            object key = SecKeyChain.QueryAsConcreteType(new SecRecord(SecKind.Key)
            {
                ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                KeyType = SecKeyType.RSA,
                Synchronizable = false
            }, out SecStatusCode code);


            if (code != SecStatusCode.Success)
            {
                // When the tag from keyId is not found, the lookup is repeated with the fixed tag
                // "ValvavanAuthKey".
                key = SecKeyChain.QueryAsConcreteType(new SecRecord(SecKind.Key)
                {
                    ApplicationTag = NSData.FromString("ValvavanAuthKey", NSStringEncoding.UTF8),
                    KeyType = SecKeyType.RSA,
                    Synchronizable = false
                }, out code);

                if (code != SecStatusCode.Success)
                    throw new CryptographicNativeException($"Failed to get private key, code: {code}");
            }

            // The cast with "as" yields null instead of throwing if the keychain item is not a
            // SecKey.
            return key as SecKey;
        }

        public RSAKeysHelper(IDiagnosticService diagnosticService, ILogger<RSAKeysHelper> logger)
        {
            _diagnosticService = diagnosticService;
            _logger = logger;
        }

        /// <summary>
        /// Signs data with the RSA PKCS1 v1.5 SHA-256 algorithm
        /// </summary>
        public byte[] SignData(string keyId, byte[] data)
        {

            SecKey privateKey = GetPrivateKey(keyId);


            // The algorithm hashes the whole message with SHA-256 itself, so callers pass raw data
            // and not a digest.
            NSData signedData = privateKey.CreateSignature(SecKeyAlgorithm.RsaSignatureMessagePkcs1v15SHA256, NSData.FromArray(data), out NSError error);

            // An error or a null signature both end in an exception, so a successful call always
            // returns bytes.
            if (error != null || signedData == null)
            {
                _logger.LogError("Error during Signing Data: " + error?.LocalizedDescription);
                throw new CryptographicNativeException("Failed to sign data: " + error?.LocalizedDescription);
            }

            return signedData.ToArray();
        }

        public byte[] GetPublicKey(string keyId)
        {
            SecKey privateKey = GetPrivateKey(keyId);
            // The public key is derived from the stored private key; no separate public key item
            // is looked up.
            SecKey publicKey = privateKey.GetPublicKey();

            // Returns the keychain's external representation of the public key as a byte array.
            return publicKey.GetExternalRepresentation().ToArray();
        }

        public string GetBase64PublicKey(string keyId)
        {
            return Convert.ToBase64String(GetPublicKey(keyId));
        }

        public void CreateKeyPair(string keyId)
        {
            // A generation error is logged by CreatePrivateKey and turned into an exception here.
            if (!CreatePrivateKey(keyId))
                throw new CryptographicNativeException("Failed to create RSA key pair");
        }

        /// <summary>
        /// Returns true only when the last removal attempt succeeds, so it also returns false when
        /// no key with that tag exists.
        /// </summary>
        public bool DeleteKeys(string keyId)
        {
            _logger.LogInformation("Deleting of RSA keys");

            SecRecord record = new SecRecord(SecKind.Key)
            {
                ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                KeyType = SecKeyType.RSA,
                Synchronizable = false
            };

            SecStatusCode code = SecKeyChain.Remove(record);

            // If the first removal fails, a second removal is attempted with a record built the
            // same way.
            if (code != SecStatusCode.Success)
            {
                record = new SecRecord(SecKind.Key)
                {
                    ApplicationTag = NSData.FromString(keyId, NSStringEncoding.UTF8),
                    KeyType = SecKeyType.RSA,
                    Synchronizable = false
                };

                code = SecKeyChain.Remove(record);
            }

            return code == SecStatusCode.Success;
        }

        public byte[] DecryptData(string keyId, byte[] encryptedData)
        {
            SecKey privateKey = GetPrivateKey(keyId);

            // Decrypts with PKCS#1 v1.5 padding; the data must have been encrypted with the
            // matching public key.
            NSData dataBuffer = privateKey.CreateDecryptedData(SecKeyAlgorithm.RsaEncryptionPkcs1,
                                                               NSData.FromArray(encryptedData),
                                                               out NSError error);

            if (error != null)
            {
                _logger.LogError("Error during Decrypting Data: " + error.LocalizedDescription);
                throw new CryptographicNativeException("Failed to decrypt data: " + error.LocalizedDescription);
            }

            return dataBuffer.ToArray();
        }
    }
}
