/*
 * Pairs the assigned accounts offered for unlock with the shared account context, so one object
 * feeds both choices.
 */
using System.Collections.Generic;

namespace CyneZa.Models
{
    public class WorkstationUnlockSelectionParams
    {
        public List<PCUnlockParams> AssignedAccounts { get; }
        public SharedAccountSelectionParams SharedAccountsContext { get; }

        public WorkstationUnlockSelectionParams(List<PCUnlockParams> assignedAccounts, SharedAccountSelectionParams sharedAccountsContext)
        {
            // A null list becomes empty; the shared context may stay null.
            AssignedAccounts = assignedAccounts ?? new();
            SharedAccountsContext = sharedAccountsContext;
        }
    }
}
