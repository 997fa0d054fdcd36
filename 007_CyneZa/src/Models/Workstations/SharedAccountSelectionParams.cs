using System.Collections.Generic;

namespace CyneZa.Models.Workstations
{
    /// <summary>
    /// Data for the shared-account selection sub-flow. Carries both the parent
    /// workstation identity and the sub-account list together with the transport context.
    /// </summary>
    public class SharedAccountSelectionParams
    {
        public string WorkstationId { get; }
        public string WorkstationName { get; }
        public List<WsBaseCredentialsModel> SharedCredentials { get; }

        // Transport context: BLE or remote, plus the optional per-connection identifiers.
        public bool IsBle { get; }
        public string ServerConnectionId { get; }
        public string RoutingId { get; }

        public SharedAccountSelectionParams(
            string workstationId,
            string workstationName,
            List<WsBaseCredentialsModel> sharedCredentials,
            bool isBle,
            string serverConnectionId = null,
            string routingId = null)
        {
            WorkstationId = workstationId;
            WorkstationName = workstationName;
            SharedCredentials = sharedCredentials ?? new List<WsBaseCredentialsModel>();
            IsBle = isBle;
            ServerConnectionId = serverConnectionId;
            RoutingId = routingId ?? string.Empty;
        }
    }
}
