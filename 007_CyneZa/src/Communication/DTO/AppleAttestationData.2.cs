/*
 * Holds an Apple attestation object as raw bytes, which System.Text.Json reads and writes as
 * Base64.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class AppleAttestationData
    {
        [JsonPropertyName("attestationObject")]
        public byte[] AttestationObject { get; set; }
    }
}
