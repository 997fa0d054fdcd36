using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Valvavan.SDK.Communication.Security
{
    public class CryptoHelper
    {
        const int IVLength = 16;
        private static readonly RSAEncryptionPadding rsaEncryptionPadding = RSAEncryptionPadding.OaepSHA256;

        public string EcryptString(byte[] key, string value)
        {
            using (var aesCrypto = new AesCryptoServiceProvider())
            {
                aesCrypto.Key = key;
                aesCrypto.Padding = PaddingMode.PKCS7;
                aesCrypto.Mode = CipherMode.CBC;
                aesCrypto.GenerateIV();

                byte[] iv = aesCrypto.IV;
                byte[] strBytes = Encoding.UTF8.GetBytes(value);
                ICryptoTransform aesInstance = aesCrypto.CreateEncryptor();
                byte[] encstringBytes = aesInstance.TransformFinalBlock(strBytes, 0, strBytes.Length);

                byte[] combinedEncStringWithIV = new byte[iv.Length + encstringBytes.Length];
                Array.Copy(iv, 0, combinedEncStringWithIV, 0, iv.Length);
                Array.Copy(encstringBytes, 0, combinedEncStringWithIV, iv.Length, encstringBytes.Length);

                return Convert.ToBase64String(combinedEncStringWithIV);
            }
        }

        public string DecryptString(byte[] key, string valueBase64)
        {
            using (var aesCrypto = new AesCryptoServiceProvider())
            {
                aesCrypto.Key = key;
                aesCrypto.Padding = PaddingMode.PKCS7;
                aesCrypto.Mode = CipherMode.CBC;

                var combined = Convert.FromBase64String(valueBase64);
                var iv = new byte[IVLength];
                Array.Copy(combined, 0, iv, 0, IVLength);
                aesCrypto.IV = iv;

                ICryptoTransform aesDecrytor = aesCrypto.CreateDecryptor();
                byte[] resultArray = aesDecrytor.TransformFinalBlock(combined, iv.Length, combined.Length - iv.Length);

                var result = Encoding.UTF8.GetString(resultArray);
                return result;
            }
        }

        public static byte[] Encrypt<T>(T data, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var ms = new MemoryStream())
            {
                AesCryptoHelper.Encrypt(ms, data, key, keyType, collectionMembersType);
                return ms.ToArray();
            }
        }

        public static byte[] Encrypt<T>(T data, byte[] password, Type[] collectionMembersType = null)
        {
            return Encrypt(data, password, CryptoKeyType.Password, collectionMembersType);
        }

        public static byte[] Encrypt(byte[] data, byte[] key, CryptoKeyType keyType)
        {
            using (var ms = new MemoryStream())
            {
                AesCryptoHelper.Encrypt(ms, data, key, keyType);
                return ms.ToArray();
            }
        }

        public static byte[] Encrypt(byte[] data, byte[] password)
        {
            return Encrypt(data, password, CryptoKeyType.Password);
        }

        public static void EncryptToFile<T>(T data, string outFileName, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var fs = new FileStream(outFileName, FileMode.Create, FileAccess.Write))
                AesCryptoHelper.Encrypt(fs, data, key, keyType, collectionMembersType);
        }

        public static void EncryptToFile<T>(T data, string outFileName, byte[] password, Type[] collectionMembersType = null)
        {
            EncryptToFile(data, outFileName, password, CryptoKeyType.Password, collectionMembersType);
        }

        public static void EncryptToFile(byte[] data, string outFileName, byte[] key, CryptoKeyType keyType)
        {
            using (var fs = new FileStream(outFileName, FileMode.Create, FileAccess.Write))
                AesCryptoHelper.Encrypt(fs, data, key, keyType);
        }

        public static void EncryptToFile(byte[] data, string outFileName, byte[] password)
        {
            EncryptToFile(data, outFileName, password, CryptoKeyType.Password);
        }

        public static T Decrypt<T>(byte[] data, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var ms = new MemoryStream(data))
                return AesCryptoHelper.Decrypt<T>(ms, key, keyType, collectionMembersType);
        }

        public static T Decrypt<T>(byte[] data, byte[] password, Type[] collectionMembersType = null)
        {
            return Decrypt<T>(data, password, CryptoKeyType.Password, collectionMembersType);
        }

        public static byte[] Decrypt(byte[] data, byte[] key, CryptoKeyType keyType)
        {
            using (var ms = new MemoryStream(data))
                return AesCryptoHelper.Decrypt(ms, key, keyType);
        }

        public static byte[] Decrypt(byte[] data, byte[] password)
        {
            return Decrypt(data, password, CryptoKeyType.Password);
        }

        public static T DecryptFromFile<T>(string inputFileName, byte[] key, CryptoKeyType keyType, Type[] collectionMembersType = null)
        {
            using (var fs = new FileStream(inputFileName, FileMode.Open, FileAccess.Read))
                return AesCryptoHelper.Decrypt<T>(fs, key, keyType, collectionMembersType);
        }

        public static T DecryptFromFile<T>(string inputFileName, byte[] password, Type[] collectionMembersType = null)
        {
            return DecryptFromFile<T>(inputFileName, password, CryptoKeyType.Password, collectionMembersType);
        }

        public static byte[] DecryptFromFile(string inputFileName, byte[] key, CryptoKeyType keyType)
        {
            using (var fs = new FileStream(inputFileName, FileMode.Open, FileAccess.Read))
                return AesCryptoHelper.Decrypt(fs, key, keyType);
        }

        public static byte[] DecryptFromFile(string inputFileName, byte[] ppassword)
        {
            return DecryptFromFile(inputFileName, ppassword, CryptoKeyType.Password);
        }

        public static byte[] EncryptUsingCertificate(byte[] data, X509Certificate2 x509Certificate2)
        {
            if (x509Certificate2 == null)
                throw new ArgumentNullException(nameof(x509Certificate2));

            return x509Certificate2.GetRSAPublicKey().Encrypt(data, rsaEncryptionPadding);
        }

        public static byte[] DecryptUsingCertificate(byte[] data, X509Certificate2 x509Certificate2)
        {
            if (x509Certificate2 == null)
                throw new ArgumentNullException(nameof(x509Certificate2));

            if (!x509Certificate2.HasPrivateKey)
                throw new Exception("Certificate not contains a private key.");

            return x509Certificate2.GetRSAPrivateKey().Decrypt(data, rsaEncryptionPadding);
        }
    }
}
