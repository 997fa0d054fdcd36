/*
 * Adds a success flag to the error fields, and the generic form also adds a typed payload read
 * from the "data" key.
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
