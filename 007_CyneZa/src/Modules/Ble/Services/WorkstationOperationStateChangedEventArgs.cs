/*
 * Event data naming a workstation, a credential and whether it is busy. All three values are fixed
 * at construction.
 */
namespace CyneZa.Modules.Ble.Services
{
    public sealed class WorkstationOperationStateChangedEventArgs : EventArgs
    {
        public WorkstationOperationStateChangedEventArgs(string workstationId, string credentialId, bool isBusy)
        {
            WorkstationId = workstationId;
            CredentialId = credentialId;
            IsBusy = isBusy;
        }

        public string WorkstationId { get; }
        public string CredentialId { get; }
        public bool IsBusy { get; }
    }
}
