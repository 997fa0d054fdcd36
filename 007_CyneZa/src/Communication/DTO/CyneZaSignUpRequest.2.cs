using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class CyneZaSignUpRequest
    {
        /// <summary>
        /// Raw attestation response.
        /// </summary>
        [JsonPropertyName("attestationResponse")]
        public AuthenticatorAttestationRawResponse AttestationResponse { get; set; }

        /// <summary>
        /// The client device OS version.
        /// </summary>
        [JsonPropertyName("os")]
        public string OS { get; set; }

        /// <summary>
        /// The client device model number and brand.
        /// <para>
        /// For example: LYA-L09-24650130 HUAWEI
        /// </para>
        /// </summary>
        [JsonPropertyName("model")]
        public string Model { get; set; }

        /// <summary>
        /// The version of the authenticatior app running on the client device.
        /// </summary>
        [JsonPropertyName("clientAppVersion")]
        public string ClientAppVersion { get; set; }

        /// <summary>
        /// Client device attestation data.
        /// </summary>
        [JsonPropertyName("attestationData")]
        public string? AttestationData { get; set; }

        /// <summary>
        /// Public key (x509PublicKey) encoded in Base64 forma.
        /// <para>
        /// The server must be able to encrypt data using the public key.
        /// The client app does not need this key.
        /// </para>
        /// </summary>
        [JsonPropertyName("encryptionKey")]
        public string EncryptionKey { get; set; }
    }
}
