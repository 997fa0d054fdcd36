/*
 * Registration body that pairs a raw FIDO2 attestation response with the device OS, model and
 * client app version. It also holds attestation data and an encryption key, both carried as plain
 * strings, each bound to the camel-case JSON key named in its attribute.
 */
using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class CyneZaSignUpRequest
    {
        [JsonPropertyName("attestationResponse")]
        public AuthenticatorAttestationRawResponse AttestationResponse { get; set; }

        [JsonPropertyName("os")]
        public string OS { get; set; }

        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonPropertyName("clientAppVersion")]
        public string ClientAppVersion { get; set; }

        [JsonPropertyName("attestationData")]
        public string AttestationData { get; set; }

        [JsonPropertyName("encryptionKey")]
        public string EncryptionKey { get; set; }
    }
}
