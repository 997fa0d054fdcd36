/*
 * Read-only inputs for a passwordless Entra ID enrollment of a PC: workstation identity, token,
 * user and domain, server URL, workstation connection id, the renew and new-server-connection
 * flags, and the SSO account. Every value is set once through the constructor.
 */
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Models
{
    public class PCEntraIdPasswordlessAuthEnrollParams
    {
        public string Token { get; }
        public string Username { get; }
        public string Domain { get; }
        public string WorkstationId { get; }
        public string DesktopName { get; }
        public bool IsRenew { get; }
        public string ServerUrl { get; }
        public string WorkstationConnectionId { get; }
        public bool IsNewServerConnectionFlow { get; }
        public SSOAccountModel SSOAccount { get;  }

        /// <summary>
        /// Parameters come in a different order from the properties, with workstationId and
        /// desktopName first and token third; because many of them are strings, swapped arguments
        /// still compile, so callers must keep this order.
        /// </summary>
        public PCEntraIdPasswordlessAuthEnrollParams(
            string workstationId, 
            string desktopName, 
            string token, 
            string username, 
            string domain,
            bool isRenew,
            string serverUrl,
            string workstationConnectionId,
            bool isNewServerConnectionFlow,
            SSOAccountModel sSOAccount)
        {
            Token = token;
            Username = username;
            Domain = domain;
            WorkstationId = workstationId;
            DesktopName = desktopName;
            IsRenew = isRenew;
            ServerUrl = serverUrl;
            WorkstationConnectionId = workstationConnectionId;
            IsNewServerConnectionFlow = isNewServerConnectionFlow;
            SSOAccount = sSOAccount;
        }
    }
}
