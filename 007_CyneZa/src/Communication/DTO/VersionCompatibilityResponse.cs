/*
 * Holds the server's version compatibility result as a raw string read from the "status" key.
 */
using Valvavan.SDK.Communication.Log;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public sealed class VersionCompatibilityResponse
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }
    }
}
