/*
 * Per-user server settings: switches for SSO account management and NFC configuration, plus an app
 * auth session lifetime.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class UserProfile
    {
        /// <summary>
        /// The JSON key is spelled differently from the property, and binding depends on the key
        /// exactly as written.
        /// </summary>
        [JsonPropertyName("isSsoAccountsManagmentEnabled")]
        public bool IsSsoAccountsManagementEnabled { get; set; }

        [JsonPropertyName("canConfigureNfc")]
        public bool CanConfigureNfc { get; set; }

        [JsonPropertyName("appAuthSessionLifetime")]
        public int AppAuthSessionLifetime { get; set; }
    }
}
