/*
 * Sign-in body holding the raw FIDO2 authenticator assertion together with the device OS, model
 * and client app version, each bound to the camel-case JSON key in its attribute.
 */
using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class CyneZaSignInRequest
    {
        [JsonPropertyName("assertionResponse")]
        public AuthenticatorAssertionRawResponse AssertionResponse { get; set; }

        [JsonPropertyName("os")]
        public string OS { get; set; }

        [JsonPropertyName("model")]
        public string Model { get; set; }

        [JsonPropertyName("clientAppVersion")]
        public string ClientAppVersion { get; set; }
    }
}
