using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CyneZa.ServerTasks;
using Xunit;

namespace Security.Tests.Core
{
    public class ServerTaskDataDecryptorTests
    {
        private sealed record TaskData(string Login, string Password);

        private readonly RSA _rsa = RSA.Create(2048);

        private byte[] Decrypt(byte[] data) => _rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA256);

        private string Envelope(object task, int version = 1, bool tamper = false)
        {
            var key = RandomNumberGenerator.GetBytes(32);
            var nonce = RandomNumberGenerator.GetBytes(12);
            var plain = JsonSerializer.SerializeToUtf8Bytes(task);
            var sealedBytes = new byte[plain.Length + 16];
            using (var aes = new AesGcm(key, 16))
                aes.Encrypt(nonce, plain, sealedBytes.AsSpan(0, plain.Length), sealedBytes.AsSpan(plain.Length));
            if (tamper) sealedBytes[0] ^= 1;
            return JsonSerializer.Serialize(new
            {
                v = version,
                k = Convert.ToBase64String(_rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA256)),
                n = Convert.ToBase64String(nonce),
                c = Convert.ToBase64String(sealedBytes),
            });
        }

        [Fact]
        public void BothFormatsDecryptToTheTaskAndTheFormatIsTold()
        {
            var task = new TaskData("alice", "s3cret");
            var rsaText = Convert.ToBase64String(_rsa.Encrypt(JsonSerializer.SerializeToUtf8Bytes(task), RSAEncryptionPadding.OaepSHA256));
            ServerTaskDataFormat? told = null;

            Assert.Equal(task, ServerTaskDataDecryptor.DecryptJson<TaskData>(rsaText, Decrypt, f => told = f));
            Assert.Equal(ServerTaskDataFormat.Rsa, told);
            Assert.Equal(task, ServerTaskDataDecryptor.DecryptJson<TaskData>("  " + Envelope(task), Decrypt, f => told = f));
            Assert.Equal(ServerTaskDataFormat.Hybrid, told);
        }

        [Fact]
        public void TamperedUnknownVersionMalformedOrForeignKeyDataIsACryptographicFailure()
        {
            var task = new TaskData("alice", "s3cret");
            var keyUsed = false;
            byte[] Watching(byte[] data) { keyUsed = true; return Decrypt(data); }

            Assert.ThrowsAny<CryptographicException>(() => ServerTaskDataDecryptor.DecryptJson<TaskData>(Envelope(task, tamper: true), Decrypt));
            // An envelope of another version never reaches the private key.
            Assert.ThrowsAny<CryptographicException>(() => ServerTaskDataDecryptor.DecryptJson<TaskData>(Envelope(task, version: 2), Watching));
            Assert.False(keyUsed);
            Assert.ThrowsAny<CryptographicException>(() => ServerTaskDataDecryptor.DecryptJson<TaskData>("{\"v\":1,\"k\":\"%%\"}", Decrypt));
            Assert.ThrowsAny<CryptographicException>(() => ServerTaskDataDecryptor.DecryptJson<TaskData>("{not json", Decrypt));
            using var other = RSA.Create(2048);
            Assert.ThrowsAny<CryptographicException>(() => ServerTaskDataDecryptor.DecryptJson<TaskData>(Envelope(task),
                data => other.Decrypt(data, RSAEncryptionPadding.OaepSHA256)));
        }
    }
}
