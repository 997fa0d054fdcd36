/*
 * Tracks operations in progress per workstation and credential, and raises StateChanged events.
 */
using System;

namespace CyneZa.Modules.Ble.Services
{
    public interface IWorkstationOperationStateService
    {
        /// <summary>
        /// Returns an IDisposable that scopes the operation, so callers can wrap it in a using
        /// block.
        /// </summary>
        IDisposable BeginOperation(string workstationId, string credentialId);
        bool IsCredentialBusy(string workstationId, string credentialId);
        bool IsWorkstationBusy(string workstationId);
        event EventHandler<WorkstationOperationStateChangedEventArgs> StateChanged;
    }
}
