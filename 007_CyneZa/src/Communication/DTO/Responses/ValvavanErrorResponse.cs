/*
 * Error code and message shared by server responses; ValvavanResponse extends this type, so every
 * response can carry both.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.Responses
{
    public class ValvavanErrorResponse
    {
        [JsonPropertyName("errorCode")]
        public string ErrorCode { get; set; }

        [JsonPropertyName("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
