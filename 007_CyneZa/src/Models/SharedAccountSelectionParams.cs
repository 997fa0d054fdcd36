/*
 * Carries the read-only context a shared account selection window needs: the workstation id and
 * name, its shared credentials, the IsBle flag and an optional server connection id.
 */
using CyneZa.Models.Workstations;
using System.Collections.Generic;

namespace CyneZa.Models
{
    /// <summary>
    /// Context for the shared account selection window.
    /// </summary>
    public class SharedAccountSelectionParams
    {
        public string WorkstationId { get; }
        public string WorkstationName { get; }
        /// <summary>
        /// Never null once constructed, since a null argument becomes an empty list; a passed list
        /// is kept by reference, so later changes by the caller show through.
        /// </summary>
        public List<WsBaseCredentialsModel> SharedCredentials { get; }
        public bool IsBle { get; }
        /// <summary>
        /// Server connection Id.
        /// </summary>
        public string ServerConnectionId { get; }

        public SharedAccountSelectionParams(string workstationId,
                                            string workstationName,
                                            List<WsBaseCredentialsModel> sharedCredentials,
                                            bool isBle,
                                            string serverConnectionId = null)
        {
            WorkstationId = workstationId;
            WorkstationName = workstationName;
            SharedCredentials = sharedCredentials ?? new();
            IsBle = isBle;
            ServerConnectionId = serverConnectionId;
        }
    }
}
