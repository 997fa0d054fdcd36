/*
 * Groups the data for unlocking a workstation: its id, the candidate accounts, a connection id and
 * the IsBle flag, all fixed at construction.
 */
using CyneZa.Models.Workstations;
using System.Collections.Generic;

namespace CyneZa.Models
{
    public class WorkstationUnlockAccountsParams
    {
        public string UnlockingWorkstationId { get; }
        public List<WorkstationAccountBaseModel> WorkstationAccounts { get; }
        public string WorkstationConnectionId { get; }
        public bool IsBle { get; }

        public WorkstationUnlockAccountsParams(string unlockingWorkstationId,
                                               List<WorkstationAccountBaseModel> workstationAccounts,
                                               string workstationConnectionId, bool isBle)
        {
            UnlockingWorkstationId = unlockingWorkstationId;
            // Unlike the other parameter classes, a null list is stored as is, so
            // WorkstationAccounts may be null.
            WorkstationAccounts = workstationAccounts;
            WorkstationConnectionId = workstationConnectionId;
            IsBle = isBle;
        }
    }
}
