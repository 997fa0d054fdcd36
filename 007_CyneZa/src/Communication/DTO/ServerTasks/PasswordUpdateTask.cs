/*
 * Payload of a password update task: the account's user principal name, an encrypted password, and
 * the domain type and name, each bound to its camel-case JSON key.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.ServerTasks
{
    class PasswordUpdateTask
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
