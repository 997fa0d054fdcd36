/*
 * Profile settings from the server: SSO account management and NFC flags plus an app session
 * lifetime.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class UserProfile
    {
        /// <summary>
        /// The JSON key's spelling differs from the property name and must match the server's key
        /// exactly.
        /// </summary>
        [JsonPropertyName("isSsoAccountsManagmentEnabled")]
        public bool IsSsoAccountsManagementEnabled { get; set; }

        [JsonPropertyName("canConfigureNfc")]
        public bool CanConfigureNfc { get; set; }

        [JsonPropertyName("appAuthSessionLifetime")]
        public int AppAuthSessionLifetime { get; set; }
    }
}
