using System.Text.Json.Serialization;

namespace CyneZa.ServerTasks;

public sealed class CyneZaEncryptedTaskData
{
    public const int CurrentVersion = 1;

    /// <summary>
    /// The decryptor rejects any version other than CurrentVersion.
    /// </summary>
    [JsonPropertyName("v")] public int Version { get; set; }

    /// <summary>
    /// The content key, wrapped with this device's public key, Base64. The content is
    /// AES-256-GCM encrypted under it.
    /// </summary>
    [JsonPropertyName("k")] public string? Key { get; set; }

    /// <summary>
    /// The AES-GCM nonce, Base64; it must decode to 12 bytes.
    /// </summary>
    [JsonPropertyName("n")] public string? Nonce { get; set; }

    /// <summary>The cipher text with the 16 byte tag appended, Base64.</summary>
    [JsonPropertyName("c")] public string? Ciphertext { get; set; }
}
