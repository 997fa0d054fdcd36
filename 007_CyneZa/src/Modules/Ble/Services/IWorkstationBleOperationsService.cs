/*
 * Declares BLE operations on workstations: connecting, unlocking, locking and checking connection
 * by workstation Guid, disconnecting everything tied to a credential id, and sending VSC offline
 * code updates over an existing connection. Operations returning OperationResult report outcomes
 * through it, and three accept an optional cancellation token.
 */
using Valvavan.BLE.Mobile;
using CyneZa.Exceptions;
using CyneZa.Models;
using CyneZa.Models.Workstations;


namespace CyneZa.Modules.Ble.Services
{
    public interface IWorkstationBleOperationsService
    {
        Task<OperationResult> ConnectToWorkstationAsync(System.Guid workstationId, CancellationToken cancellationToken = default);

        /// <summary>
        /// The routing id, error callback and token are optional, but
        /// applyVscOfflineCodesUpdateIfNeeded defaults to true, so callers must pass false to opt
        /// out.
        /// </summary>
        Task<OperationResult> UnlockWorkstationAsync(
            WorkstationCredentialParams workstationCredential,
            string? routingId = null,
            Action<Exception?>? supplementalBluetoothErrorHandler = null,
            CancellationToken cancellationToken = default,
            bool applyVscOfflineCodesUpdateIfNeeded = true);

        /// <summary>
        /// Verification failures can go to two optional callbacks: a synchronous one for any
        /// Exception and an awaited one for ServerActionException.
        /// </summary>
        Task<OperationResult> ConnectAndUnlockAsync(
            WorkstationCredentialParams workstationCredential,
            Action<Exception>? onVerificationError = null,
            Func<ServerActionException, Task>? onVerificationServerActionException = null,
            CancellationToken cancellationToken = default);

        bool IsConnected(System.Guid workstationId);

        Task DisconnectAllWorkstationsForCredentialAsync(string credentialId);

        Task<OperationResult> LockWorkstationAsync(System.Guid workstationId);

        Task SendVscOfflineCodesBleUpdateAsync(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential);
    }
}
