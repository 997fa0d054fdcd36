using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    /// <summary>
    /// Android-specific attestation data containing Play Integrity token
    /// </summary>
    public class AndroidAttestationData
    {
        /// <summary>
        /// Neither field has a default, so unset values stay null and are written as null unless
        /// the serializer is set to ignore nulls.
        /// </summary>
        [JsonPropertyName("integrityToken")]
        public string IntegrityToken { get; set; }

        /// <summary>
        /// Android 14+ keystore attestation certificate chain
        /// </summary>
        [JsonPropertyName("keystoreCertificates")]
        public string[] KeystoreCertificates { get; set; }
    }
}
