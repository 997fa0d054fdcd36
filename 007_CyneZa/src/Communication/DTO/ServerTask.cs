/*
 * Task sent by the server, with an id, a type string and a string data payload; ToString gives a
 * readable label for logs.
 */
using System;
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

        public override string ToString()
        {
            // Known types map to fixed wording, so Type "sync_account" with Id "7" gives "account
            // sync task '7'". Any other type, including null, falls to the last arm.
            return Type switch
            {
                "password_update" => $"password update task '{Id}'",
                "sync_account" => $"account sync task '{Id}'",
                "delete_account" => $"account deletion task '{Id}'",
                _ => $"task '{Id}' of unknown type '{Type}'",
            };
        }
    }
}
