/*
 * Error part of a server reply: a code and a message, read from the JSON keys errorCode and
 * errorMessage.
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
