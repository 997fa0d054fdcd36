/*
 * Holds the six string values of a legacy SSO registration (server, user, session, vault, OTP
 * secret and user name) in one read-only object.
 */
using CyneZa.Communication;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Fido2;
using CyneZa.Modules.SsoAccounts.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.AuthenticatorPages;
using CyneZa.Services;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace CyneZa.Modules.SsoAccounts
{
    class LegacySSORegistrationParams
    {
        public string ServerUrl { get; }
        public string UserId { get; }

        public string SessionId { get; }
        public string SwVaultId { get; }
        public string OtpSecret { get; }
        public string UserName { get; }

        /// <summary>
        /// Copies each argument into its get-only property unchanged, so the values are fixed once
        /// constructed and no null or empty checks are made.
        /// </summary>
        public LegacySSORegistrationParams(string serverUrl,
            string userId,
            string sessionId,
            string swVaultId,
            string otpSecret,
            string userName)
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
