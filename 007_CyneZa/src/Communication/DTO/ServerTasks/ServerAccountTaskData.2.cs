/*
 * Describes an account sent by the server: its id, login type, login, password and OTP secret,
 * plus associated URLs and apps.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.ServerTasks
{
    internal class ServerAccountTaskData
    {
        [JsonPropertyName("accountId")]
        public string AccountId { get; set; }

        [JsonPropertyName("loginType")]
        public LoginType LoginType { get; set; }

        [JsonPropertyName("login")]
        public string Login { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonPropertyName("otpSecret")]
        public string OtpSecret { get; set; }

        /// <summary>
        /// Urls and Apps start as empty lists, so a new instance has no null lists, though an
        /// explicit JSON null can still set them to null.
        /// </summary>
        [JsonPropertyName("urls")]
        public List<string> Urls { get; set; } = new List<string>();

        [JsonPropertyName("apps")]
        public List<string> Apps { get; set; } = new List<string>();
    }
}
