namespace CyneZa.Modules.Ble.Services
{
    /// <summary>Event data for a change in whether a workstation/credential pair is busy with an operation.</summary>
    public sealed class WorkstationOperationStateChangedEventArgs : EventArgs
    {
        public WorkstationOperationStateChangedEventArgs(string workstationId, string? credentialId, bool isBusy)
        {
            WorkstationId = workstationId;
            CredentialId = credentialId;
            IsBusy = isBusy;
        }

        /// <summary>The identifier of the workstation.</summary>
        public string WorkstationId { get; }

        /// <summary>The pair's credential, if any.</summary>
        public string? CredentialId { get; }

        /// <summary>Whether the pair is busy.</summary>
        public bool IsBusy { get; }
    }
}
