namespace CyneZa.Models.Workstations
{
    public class WorkstationUnlockScannerParams
    {
        public WorkstationCredentialParams WorkstationCredential { get; set; }

        public WorkstationUnlockScannerParams(WorkstationCredentialParams workstationCredential)
        {
            WorkstationCredential = workstationCredential ?? throw new ArgumentNullException(nameof(workstationCredential));
        }
    }


    public class WorkstationUnlockSelectionParams
    {
        // Unlock selection (Plugin.Maui.Mopups) can be launched from cards page (single workstation selection)
        // or from account selection (multiple workstation selection).
        // The caller is expected to handle each result.
        public List<PCUnlockParams> AssignedAccounts { get; }
        public SharedAccountSelectionParams SharedAccountsContext { get; }

        public WorkstationUnlockSelectionParams(
            List<PCUnlockParams> assignedAccounts,
            SharedAccountSelectionParams sharedAccountsContext)
        {
            // The target workstation-specific credentials which are matching by lookup for unlock
            AssignedAccounts = assignedAccounts ?? new List<PCUnlockParams>();

            // Additional context for cases when PC in question has 'Allow domain credential sharing' flag
            // and has shared credentials (both either AAD or Domain can be active but the client will always send all)
            SharedAccountsContext = sharedAccountsContext;
        }
    }
}
