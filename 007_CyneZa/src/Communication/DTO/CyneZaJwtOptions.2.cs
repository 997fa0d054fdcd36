/*
 * Pairs a request identifier with Fido2NetLib assertion options under the JSON keys requestId and
 * options.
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
