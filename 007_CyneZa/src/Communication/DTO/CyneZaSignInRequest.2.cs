using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class CyneZaSignInRequest
    {
        /// <summary>
        /// Raw assertion response.
        /// </summary>
        [JsonPropertyName("assertionResponse")]
        public AuthenticatorAssertionRawResponse AssertionResponse { get; set; }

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
    }
}
