/*
 * Declares the Bluetooth LE operations on workstations: connecting by workstation id, unlocking
 * with a credential, a combined connect-and-unlock, checking connection state, disconnecting per
 * credential, locking, and sending offline code updates. Most operations report their outcome as
 * an OperationResult rather than a bare Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valvavan.BLE.Mobile;
using CyneZa.Models;
using CyneZa.Models.Workstations;

namespace CyneZa.Modules.Ble.Services
{
    public interface IWorkstationBleOperationsService
    {
        Task<OperationResult> ConnectToWorkstationAsync(Guid workstationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// All parameters after the credential are optional: routingId and the extra Bluetooth
        /// error handler default to null, and the offline codes update flag defaults to true.
        /// </summary>
        Task<OperationResult> UnlockWorkstationAsync(
            WorkstationCredentialParams workstationCredential,
            string routingId = null,
            Action<Exception> supplementalBluetoothErrorHandler = null,
            CancellationToken cancellationToken = default,
            bool applyVscOfflineCodesUpdateIfNeeded = true);
        /// <summary>
        /// Takes two optional callbacks: a synchronous one for any verification Exception and an
        /// asynchronous one for ServerActionException.
        /// </summary>
        Task<OperationResult> ConnectAndUnlockAsync(
            WorkstationCredentialParams workstationCredential,
            Action<Exception> onVerificationError = null,
            Func<CyneZa.Exceptions.ServerActionException, Task> onVerificationServerActionException = null,
            CancellationToken cancellationToken = default);
        bool IsConnected(Guid workstationId);
        Task DisconnectAllWorkstationsForCredentialAsync(string credentialId);
        Task<OperationResult> LockWorkstationAsync(Guid workstationId);
        /// <summary>
        /// Works on an existing BleWorkstationConnection rather than a workstation id.
        /// </summary>
        Task SendVscOfflineCodesBleUpdateAsync(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential);
    }
}
