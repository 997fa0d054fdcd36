/*
 * Holds the six values of an SSO registration in get-only properties, set once by the constructor
 * and unchangeable afterwards.
 */
namespace CyneZa.Modules.OperationsProcessors
{
    class SSORegistrationParams
    {
        public string ServerUrl { get; }
        public string UserId { get; }
        public string SessionId { get; }
        public string SwVaultId { get; }
        public string OtpSecret { get; }
        public string UserName { get; }

        /// <summary>
        /// Arguments are stored as given, with no null or empty checks.
        /// </summary>
        public SSORegistrationParams(string serverUrl, string userId, string sessionId, string swVaultId, string otpSecret, string userName)
        {
            ServerUrl = serverUrl;
            UserId = userId;
            SessionId = sessionId;
            SwVaultId = swVaultId;
            OtpSecret = otpSecret;
            UserName = userName;
        }
    }
}
