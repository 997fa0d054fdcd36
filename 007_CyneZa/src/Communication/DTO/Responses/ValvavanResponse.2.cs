/*
 * Builds the server reply envelope by inheritance: a success flag added to the error fields, and a
 * generic form adding a typed data payload.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.Responses
{
    public class ValvavanResponse : ValvavanErrorResponse
    {
        [JsonPropertyName("succeeded")]
        public bool Succeeded { get; set; }
    }

    public class ValvavanResponse<T> : ValvavanResponse
    {
        [JsonPropertyName("data")]
        public T Data { get; set; }
    }
}
