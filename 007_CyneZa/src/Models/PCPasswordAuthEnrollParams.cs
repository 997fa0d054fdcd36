/*
 * Read-only inputs for a password-based PC enrollment: the SSO account, workstation id and desktop
 * name, user name, domain, account type, server URL and connection id, all set once in the
 * constructor.
 */
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Models
{
    public class PCPasswordAuthEnrollParams
    {
        public string UserName { get; }
        public string Domain { get; }
        public string WorkstationId { get; }
        public string DesktopName { get; }
        public AccountType AccountType { get; }
        public string ServerUrl { get; }
        public string ConnectionId { get; }
        public SSOAccountModel SSOAccountModel { get; }

        /// <summary>
        /// The SSO account comes first and the remaining arguments are mostly strings, so mixing up
        /// username and domain, or serverUrl and connectionId, compiles without error.
        /// </summary>
        public PCPasswordAuthEnrollParams(SSOAccountModel sSOAccountModel, string workstationId, string desktopName, string username, string domain, AccountType accountType, string serverUrl, string connectionId)
        {
            this.SSOAccountModel = sSOAccountModel;
            UserName = username;
            Domain = domain;
            WorkstationId = workstationId;
            DesktopName = desktopName;
            AccountType = accountType;
            ServerUrl = serverUrl;
            ConnectionId = connectionId;
        }
    }
}
