/*
 * Server reply that starts sign-in: FIDO2 assertion options plus a RequestId that
 * AuthTokenProvider passes back when requesting the JWT.
 */
using Fido2NetLib;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class CyneZaJwtOptions
    {
        [JsonPropertyName("requestId")]
        public string RequestId { get; set; }

        [JsonPropertyName("options")]
        public AssertionOptions Options { get; set; }
    }
}
