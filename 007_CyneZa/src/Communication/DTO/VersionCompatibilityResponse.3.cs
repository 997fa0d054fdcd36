/*
 * Holds the server's version compatibility verdict as a single status string.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO;

public sealed class VersionCompatibilityResponse
{
    [JsonPropertyName("status")]
    public string Status { get; set; }
}
