/*
 * Account details carried in account task data: account id, login type and login, password, OTP
 * secret, and the associated URLs and apps.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO.ServerTasks
{
    class ServerAccountTaskData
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
        /// Both lists start empty, so a payload that omits "urls" or "apps" gives an empty list
        /// instead of null.
        /// </summary>
        [JsonPropertyName("urls")]
        public List<string> Urls { get; set; } = new();
        [JsonPropertyName("apps")]
        public List<string> Apps { get; set; } = new();
    }
}
