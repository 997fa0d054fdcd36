/*
 * Describes one server task by id and type, and keeps its payload as an unparsed string in Data.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class ServerTask
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public string Data { get; set; }
    }
}
