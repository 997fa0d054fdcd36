/*
 * Payload of a password update task: a user principal name, an already encrypted password, and a
 * domain type and name, all plain strings.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.ServerTasks
{
    internal class PasswordUpdateTask
    {
        [JsonPropertyName("userPrincipalName")]
        public string UserPrincipalName { get; set; }

        [JsonPropertyName("encryptedPassword")]
        public string EncryptedPassword { get; set; }

        [JsonPropertyName("domainType")]
        public string DomainType { get; set; }

        [JsonPropertyName("domainName")]
        public string DomainName { get; set; }
    }
}
