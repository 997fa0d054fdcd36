using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Valvavan.SDK.Communication.Security
{
    /// <summary>
    /// AES-GCM sealing of data to a stream. Layout: format version (1 byte), the PBKDF2 salt
    /// (Password keys only), nonce, tag, ciphertext. A wrong key fails the tag check: that is
    /// AuthFailed for AEAD keys and CryptographyInvalidPassword for the others.
    /// </summary>
    public static class AesCryptoHelper
    {
        const byte FormatVersion = 1;
        const int SaltLength = 16;
        const int NonceLength = 12;
        const int TagLength = 16;

        public static void Encrypt<T>(Stream output, T data, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(T), collectionMembersType ?? Type.EmptyTypes).Serialize(ms, data);
                Encrypt(output, ms.ToArray(), key, keyType);
            }
        }

        public static void Encrypt(Stream output, byte[] data, byte[] key, CryptoKeyType keyType)
        {
            byte[] salt = keyType == CryptoKeyType.Password ? CryptoUtils.CreateRandomBuf(SaltLength) : new byte[0];
            byte[] nonce = CryptoUtils.CreateRandomBuf(NonceLength);
            byte[] tag = new byte[TagLength];
            byte[] cipher = new byte[data.Length];

            using (var aes = new AesGcm(GetKey(key, keyType, salt), TagLength))
                aes.Encrypt(nonce, data, cipher, tag);

            output.WriteByte(FormatVersion);
            output.Write(salt, 0, salt.Length);
            output.Write(nonce, 0, nonce.Length);
            output.Write(tag, 0, tag.Length);
            output.Write(cipher, 0, cipher.Length);
        }

        public static T Decrypt<T>(Stream input, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var ms = new MemoryStream(Decrypt(input, key, keyType)))
                return (T)new XmlSerializer(typeof(T), collectionMembersType ?? Type.EmptyTypes).Deserialize(ms);
        }

        public static byte[] Decrypt(Stream input, byte[] key, CryptoKeyType keyType)
        {
            byte[] all;
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                all = ms.ToArray();
            }

            int saltLength = keyType == CryptoKeyType.Password ? SaltLength : 0;
            int headerLength = 1 + saltLength + NonceLength + TagLength;
            if (all.Length < headerLength)
                throw new ValvavanException(ValvavanErrorCode.FileCorruptOrPasswordIncorrect);
            if (all[0] != FormatVersion)
                throw new ValvavanException(ValvavanErrorCode.UnknownFileVersion);

            byte[] salt = all.AsSpan(1, saltLength).ToArray();
            var nonce = all.AsSpan(1 + saltLength, NonceLength);
            var tag = all.AsSpan(1 + saltLength + NonceLength, TagLength);
            var cipher = all.AsSpan(headerLength);
            byte[] plain = new byte[cipher.Length];

            try
            {
                using (var aes = new AesGcm(GetKey(key, keyType, salt), TagLength))
                    aes.Decrypt(nonce, cipher, tag, plain);
            }
            catch (AuthenticationTagMismatchException)
            {
                throw new ValvavanException(keyType == CryptoKeyType.AEAD
                    ? ValvavanErrorCode.AuthFailed
                    : ValvavanErrorCode.CryptographyInvalidPassword);
            }

            return plain;
        }

        static byte[] GetKey(byte[] key, CryptoKeyType keyType, byte[] salt)
        {
            return keyType == CryptoKeyType.Password ? CryptoUtils.GetPbkdf2Bytes(key, salt) : key;
        }
    }
}
