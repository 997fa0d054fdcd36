using System.Security.Cryptography;
using System.Text.Json;

namespace CyneZa.ServerTasks;

/// <summary>
/// Reads a task's encrypted data in either of the two formats a server produces, telling
/// them apart by what the text is: Base64 of RSA ciphertext for the original format, and the
/// JSON envelope for the hybrid one. The device never produces a task's data, so encrypting
/// is the servers' side of this.
/// 
/// A key that does not match the message reaches here as the decrypt callback's
/// cryptographic failure; an envelope of a version this device does not read, or malformed
/// data, is reported as a cryptographic failure too.
/// </summary>
public static class ServerTaskDataDecryptor
{
    /// <summary>The content key's length, fixed by the agreed cipher suite.</summary>
    private const int AesKeySize = 32;

    /// <summary>The nonce's length, fixed likewise.</summary>
    private const int NonceSize = 12;

    private const int TagSize = 16;

    /// <param name="formatDetected">Told which format the text was in before it is decrypted.</param>
    /// <exception cref="CryptographicException">The data does not decrypt under the key given, or the envelope is not of a version this device reads.</exception>
    public static T DecryptJson<T>(string data, Func<byte[], byte[]> rsaDecrypt, Action<ServerTaskDataFormat>? formatDetected = null)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(rsaDecrypt);
        var format = DetectFormat(data);
        // Told before decrypting, so the caller learns the format even when decryption fails.
        formatDetected?.Invoke(format);
        return format == ServerTaskDataFormat.Hybrid
            ? DecryptHybrid<T>(data, rsaDecrypt)
            : DecryptRsa<T>(data, rsaDecrypt);
    }

    /// <summary>
    /// A record is the envelope exactly when it begins, save whitespace, with the object's
    /// opening brace, since the original format is Base64 and never a JSON object.
    /// </summary>
    public static ServerTaskDataFormat DetectFormat(string data)
    {
        var trimmed = data.AsSpan().TrimStart();
        // Empty or whitespace-only text counts as the original format.
        return !trimmed.IsEmpty && trimmed[0] == '{'
            ? ServerTaskDataFormat.Hybrid
            : ServerTaskDataFormat.Rsa;
    }

    private static T DecryptRsa<T>(string data, Func<byte[], byte[]> rsaDecrypt)
    {
        // A failure of the callback is passed on as it is.
        var plaintext = rsaDecrypt(DecodeBase64(data, nameof(data)));
        try
        {
            return Deserialize<T>("Decrypted task data", () => JsonSerializer.Deserialize<T>(plaintext));
        }
        finally
        {
            // The plaintext is cleared even when deserializing throws.
            CryptographicOperations.ZeroMemory(plaintext);
        }
    }

    private static T DecryptHybrid<T>(string data, Func<byte[], byte[]> rsaDecrypt)
    {
        var envelope = Deserialize<CyneZaEncryptedTaskData>("Task data envelope",
            () => JsonSerializer.Deserialize<CyneZaEncryptedTaskData>(data));
        // The version is checked before anything is decoded or the private key is used.
        if (envelope.Version != CyneZaEncryptedTaskData.CurrentVersion)
            throw new CryptographicException($"Unsupported task data version {envelope.Version}");

        var wrappedKey = DecodeBase64(envelope.Key, "k");
        var nonce = DecodeBase64(envelope.Nonce, "n");
        var sealedBytes = DecodeBase64(envelope.Ciphertext, "c");
        // The lengths are checked before rsaDecrypt, so a malformed envelope never reaches the
        // private key.
        if (nonce.Length != NonceSize)
            throw new CryptographicException($"Task data nonce is {nonce.Length} bytes, expected {NonceSize}");
        if (sealedBytes.Length < TagSize)
            throw new CryptographicException(
                $"Task data ciphertext is {sealedBytes.Length} bytes, shorter than the {TagSize}-byte tag");

        var key = rsaDecrypt(wrappedKey);
        // Example: 48 sealed bytes give 32 of plaintext and a 16-byte tag. Exactly 16 sealed bytes
        // give empty plaintext.
        var plaintext = new byte[sealedBytes.Length - TagSize];
        try
        {
            // Inside the try, so a key of the wrong length is still cleared.
            if (key.Length != AesKeySize)
                throw new CryptographicException($"Task data key is {key.Length} bytes, expected {AesKeySize}");
            using var aes = new AesGcm(key, TagSize);
            // A wrong tag throws AuthenticationTagMismatchException, which is a
            // CryptographicException.
            aes.Decrypt(nonce,
                ciphertext: sealedBytes.AsSpan(0, plaintext.Length),
                tag: sealedBytes.AsSpan(plaintext.Length),
                plaintext: plaintext);
            return Deserialize<T>("Decrypted task data", () => JsonSerializer.Deserialize<T>(plaintext));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
            CryptographicOperations.ZeroMemory(plaintext);
        }
    }

    /// <summary>
    /// A malformed record, or one that reads as <c>null</c>, is task data this device could
    /// not read, so the caller gets the same cryptographic failure as for an undecryptable one.
    /// </summary>
    private static T Deserialize<T>(string what, Func<T?> deserialize)
    {
        T? value;
        try { value = deserialize(); }
        catch (JsonException ex) { throw new CryptographicException($"{what} is not valid JSON (path {ex.Path})"); }
        // JSON null is rejected just like malformed JSON.
        return value ?? throw new CryptographicException($"{what} is JSON null");
    }

    private static byte[] DecodeBase64(string? value, string field)
    {
        if (string.IsNullOrEmpty(value))
            throw new CryptographicException($"Task data field '{field}' is missing");
        try
        {
            return Convert.FromBase64String(value);
        }
        catch (FormatException)
        {
            throw new CryptographicException($"Task data field '{field}' is not valid base64");
        }
    }
}
