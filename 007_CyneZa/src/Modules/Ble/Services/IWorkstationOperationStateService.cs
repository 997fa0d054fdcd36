/*
 * Declares busy-state tracking for workstation operations: BeginOperation returns an IDisposable
 * handle, alongside busy queries and a StateChanged event.
 */
using CyneZa.Modules.Ble.Services;

namespace CyneZa.Modules.Ble.Services
{
    public interface IWorkstationOperationStateService
    {
        IDisposable BeginOperation(string workstationId, string credentialId);

        bool IsCredentialBusy(string workstationId, string credentialId);
        bool IsWorkstationBusy(string workstationId);

        event System.EventHandler<WorkstationOperationStateChangedEventArgs> StateChanged;
    }
}
