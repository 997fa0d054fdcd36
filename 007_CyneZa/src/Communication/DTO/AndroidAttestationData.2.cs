/*
 * Carries Android attestation evidence as JSON: an integrity token string plus an array of
 * keystore certificate strings.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class AndroidAttestationData
    {
        [JsonPropertyName("integrityToken")]
        public string IntegrityToken { get; set; }

        [JsonPropertyName("keystoreCertificates")]
        public string[] KeystoreCertificates { get; set; }
    }
}
