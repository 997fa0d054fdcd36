using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    /// <summary>
    /// iOS-specific attestation data containing Apple App Attest object
    /// </summary>
    public class AppleAttestationData
    {
        /// <summary>
        /// System.Text.Json writes this byte array as a Base64 string.
        /// </summary>
        [JsonPropertyName("attestationObject")]
        public byte[] AttestationObject { get; set; }
    }
}
