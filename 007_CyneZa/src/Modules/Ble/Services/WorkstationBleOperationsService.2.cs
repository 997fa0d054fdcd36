/*
 * Runs workstation operations over BLE: connecting, unlocking with a password or PIN credential,
 * locking, disconnecting by credential, and pushing new offline codes. ConnectAndUnlockAsync marks
 * the credential busy in the operation state service for the whole call. Inside that scope it
 * connects if needed, checks whether a logon is possible, and may verify an SSO account with the
 * server before handing off to UnlockWorkstationAsync. UnlockWorkstationAsync connects again
 * through the shared helper and picks the unlock command by credential type. It then records an
 * unlock marker and refreshes the link notification. Connect, unlock and lock bodies run inside
 * ErrorsHandler.HandleBluetoothOperationErrors, each with its own logging error callback.
 */
using Valvavan.BLE.Common.Commands;
using Valvavan.BLE.Mobile;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble.Commands;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Modules.Ble.Services
{
    public class WorkstationBleOperationsService : IWorkstationBleOperationsService
    {
        private readonly BluetoothService _bluetoothService;
        private readonly IVscWsCredentialsService _vscCredentialsService;
        private readonly IPasswordBasedWsCredentialsService _passwordCredentialsService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly CyneZa.Modules.SSO.Services.ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        /// <summary>
        /// Holds a busy mark for the workstation and credential pair only while
        /// ConnectAndUnlockAsync runs. A direct call to UnlockWorkstationAsync does not set it.
        /// </summary>
        private readonly IWorkstationOperationStateService _operationState;
        private readonly INotificationPermissionService _notificationPermissionService;
        private readonly ILinkNotificationCoordinator _linkNotificationCoordinator;
        private readonly ILogger<WorkstationBleOperationsService> _logger;

        public WorkstationBleOperationsService(
            BluetoothService bluetoothService,
            IVscWsCredentialsService vscCredentialsService,
            IPasswordBasedWsCredentialsService passwordCredentialsService,
            IWorkstationAccountsService workstationAccountsService,
            IPhoneInfoService phoneInfoService,
            CyneZa.Modules.SSO.Services.ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IWorkstationOperationStateService operationState,
            INotificationPermissionService notificationPermissionService,
            ILinkNotificationCoordinator linkNotificationCoordinator,
            ILogger<WorkstationBleOperationsService> logger)
        {
            _bluetoothService = bluetoothService;
            _vscCredentialsService = vscCredentialsService;
            _passwordCredentialsService = passwordCredentialsService;
            _workstationAccountsService = workstationAccountsService;
            _phoneInfoService = phoneInfoService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _operationState = operationState;
            _notificationPermissionService = notificationPermissionService;
            _linkNotificationCoordinator = linkNotificationCoordinator;
            _logger = logger;
        }

        /// <summary>
        /// Re-syncs the link foreground service notification after a link state change.
        /// Exceptions are swallowed: a missing notification must never break the actual operation.
        /// If a connection is active, notification permission is requested before refreshing.
        /// </summary>
        private async Task EnsureLinkNotificationVisibleAsync()
        {
            try
            {
                // GetConnectedDevices counts every connected device, not only the workstation that
                // was just handled.
                if (_bluetoothService.GetConnectedDevices().Count > 0)
                {
                    await _notificationPermissionService.EnsureGrantedAsync();
                }

                // The refresh runs in both cases, including when no device is connected.
                await _linkNotificationCoordinator.RefreshAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not refresh the foreground service notification; the link is unaffected");
            }
        }

        /// <summary>
        /// Connects to the workstation over BLE WITHOUT performing an unlock.
        /// </summary>
        public async Task<OperationResult> ConnectToWorkstationAsync(Guid workstationId, CancellationToken cancellationToken = default)
        {
            // The inner catch only logs and rethrows, so each failure still reaches ErrorsHandler,
            // which also receives OnError. The value returned here is whatever that handler
            // produces.
            var result = await ErrorsHandler.HandleBluetoothOperationErrors(async () =>
            {
                try
                {
                    _logger.LogInformation("Connecting to workstation {WorkstationId} (no unlock)", workstationId);

                    // Every BLE entry point in this class awaits InitializeAsync before touching a
                    // connection.
                    await _bluetoothService.InitializeAsync();

                    // The helper gets the accounts service together with the workstation id so it
                    // can reach the device. It returns a connection object that may be unconnected
                    // instead of throwing.
                    var connection = await WorkstationBleConnectHelper.ConnectWithSavedBleDeviceIdAsync(_bluetoothService, _workstationAccountsService, workstationId, cancellationToken);
                    // A connection object that is not connected is turned into
                    // DeviceConnectionException. That way it takes the same logged path as a
                    // thrown failure.
                    if (!connection.IsConnected)
                    {
                        throw new DeviceConnectionException();
                    }

                    _logger.LogInformation("Connected to workstation {WorkstationId}", workstationId);
                    return new OperationResult(true, string.Empty, 0);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to connect to workstation {WorkstationId}", workstationId);
                    throw;
                }
            }, OnError);

            return result;
        }

        public async Task<OperationResult> ConnectAndUnlockAsync(WorkstationCredentialParams workstationCredential, Action<Exception> onVerificationError = null, Func<ServerActionException, Task> onVerificationServerActionException = null, CancellationToken cancellationToken = default)
        {
            // These checks run before the busy scope opens and outside any error handler, so a
            // missing workstation model or credential throws straight to the caller.
            if (workstationCredential?.WorkstationModel == null || workstationCredential.Credential == null)
                throw new ArgumentNullException(nameof(workstationCredential));

            var workstation = workstationCredential.WorkstationModel;
            var credential = workstationCredential.Credential;
            // Guid.Parse throws FormatException for an id that is not a GUID, and that exception
            // also reaches the caller unhandled.
            var workstationGuid = Guid.Parse(workstation.WorkstationId);
            // Every return and exception below leaves through this using block, so the busy mark
            // is removed on all paths, including the early returns.
            using (_operationState.BeginOperation(workstation.WorkstationId, credential.Id))
            {
            // Step 1: Connect to workstation if not already connected
            if (!_bluetoothService.IsConnectedToDevice(workstationGuid))
            {
                _logger.LogInformation("Workstation not connected, connecting first");
                // Connect failures are read from the returned result rather than caught here.
                var connectResult = await ConnectToWorkstationAsync(workstationGuid, cancellationToken);

                if (!connectResult.Success)
                {
                    _logger.LogWarning("Connect failed: {ResultTitle}", connectResult.ResultTitle);
                    // An empty result title falls back to the generic localized connect-failed
                    // text.
                    var connectMessage = string.IsNullOrEmpty(connectResult.ResultTitle)
                        ? LocalizedResources.Instance["Toast.Error.ConnectFailed"]
                        : connectResult.ResultTitle;
                    // The unlock is not attempted, and the connect result's exception is passed on
                    // in the failure result.
                    return new OperationResult(false, connectMessage, 5000, "", connectResult.Exception);
                }
            }

            // Step 1.5: If the workstation cannot be logged on, keep the connected link and
            // refresh the foreground notification instead of sending an unlock command.
            if (!_bluetoothService.GetCanLogon(workstationGuid))
            {
                await EnsureLinkNotificationVisibleAsync();
                // Reported as a success with the already-unlocked text, although no unlock command
                // was sent.
                return new OperationResult(true, LocalizedResources.Instance["Toast.Info.ConnectedWorkstationAlreadyUnlocked"], 3000);
            }

            // Step 1.7: V4 SSO pre-unlock verification.
            // The account is verified with the server before the unlock command is sent.
            if (!string.IsNullOrEmpty(credential.V4SSOAccountId) && !string.IsNullOrEmpty(credential.ServerUrl))
            {
                // This runs only when the credential has both an SSO account id and a server url.
                // The two caller callbacks are passed through unchanged.
                var verification = await _ssoAccountSynchronizationService.VerifyAccountBeforeUnlockAsync(
                    credential.V4SSOAccountId,
                    credential.ServerUrl,
                    onVerificationError,
                    onVerificationServerActionException);

                if (!verification.Success)
                {
                    // A failed verification is returned as it is, and no unlock command is sent.
                    return verification;
                }
            }

            // Step 2: Unlock workstation
            var unlockResult = await UnlockWorkstationAsync(workstationCredential, cancellationToken: cancellationToken);

            // The unlock call connects again through the helper even after step 1, and it passes
            // no routing id, so the payload's routing field is empty.
            return unlockResult;
            }
        }

        /// <summary>
        /// routingId becomes the last payload field. supplementalBluetoothErrorHandler runs after
        /// the error has been logged. applyVscOfflineCodesUpdateIfNeeded only matters for PIN-based
        /// credentials.
        /// </summary>
        public async Task<OperationResult> UnlockWorkstationAsync(
            WorkstationCredentialParams workstationCredential,
            string routingId = null,
            Action<Exception> supplementalBluetoothErrorHandler = null,
            CancellationToken cancellationToken = default,
            bool applyVscOfflineCodesUpdateIfNeeded = true)
        {
            var result = await ErrorsHandler.HandleBluetoothOperationErrors(async () =>
            {
                try
                {
                    // These argument checks sit inside the handled block, so unlike in
                    // ConnectAndUnlockAsync they are logged and passed to the error callbacks.
                    if (workstationCredential == null)
                        throw new ArgumentNullException(nameof(workstationCredential));

                    var workstationId = workstationCredential.WorkstationModel?.WorkstationId;
                    if (string.IsNullOrEmpty(workstationId))
                        throw new ArgumentException("Workstation ID is required", nameof(workstationCredential));

                    _logger.LogInformation("Starting BLE unlock for workstation {WorkstationId}", workstationId);

                    await _bluetoothService.InitializeAsync();

                    var workstationGuid = Guid.Parse(workstationId);
                    // Captured before the helper call, because after that call the link is
                    // connected either way. It is used below to choose the message and the success
                    // flag.
                    var isAlreadyConnected = _bluetoothService.IsConnectedToDevice(workstationGuid);

                    var connection = await WorkstationBleConnectHelper.ConnectWithSavedBleDeviceIdAsync(_bluetoothService, _workstationAccountsService, workstationGuid, cancellationToken);

                    if (!connection.IsConnected)
                    {
                        throw new DeviceConnectionException();
                    }

                    // If CanLogon is false, the workstation is already unlocked
                    if (!connection.CanLogon)
                    {
                        _logger.LogInformation("Workstation connected but already unlocked (CanLogon=false), skipping unlock command");
                        // The marker is set even though no command is sent on this path.
                        TrySetBleUnlockMarker(workstationCredential);
                        var alreadyUnlockedMessage = LocalizedResources.Instance["Toast.Info.ConnectedWorkstationAlreadyUnlocked"];
                        if (isAlreadyConnected)
                        {
                            alreadyUnlockedMessage = LocalizedResources.Instance["Exception.PcUnlock.NotReady"];
                        }

                        // If the link was opened by this call, the result is a success with the
                        // already-unlocked text. If the link already existed, the result is a
                        // failure with the not-ready text.
                        var isSuccessful = !isAlreadyConnected;
                        return new OperationResult(isSuccessful, alreadyUnlockedMessage, 3000);
                    }

                    _logger.LogInformation("Connected to workstation, sending unlock command");

                    // Send unlock command based on credential type
                    if (workstationCredential.Credential is PasswordBasedWsCredentialsModel passwordCredential)
                    {
                        // Both unlock helpers throw BleWorkstationUnlockException when the device
                        // gives no response or reports an error. The catch below logs that
                        // exception and rethrows it.
                        await UnlockWithPassword(connection, passwordCredential, routingId);
                    }
                    else if (workstationCredential.Credential is VscWsCredentialsModel vscCredential)
                    {
                        // The offline-codes flag is passed through, so a caller can unlock without
                        // triggering a code update.
                        await UnlockWithVsc(connection, vscCredential, routingId, applyVscOfflineCodesUpdateIfNeeded);
                    }
                    else
                    {
                        // A null credential also lands here; its type name interpolates as empty.
                        throw new InvalidOperationException($"Unknown account type: {workstationCredential.Credential?.GetType().Name}");
                    }

                    _logger.LogInformation("Workstation unlocked successfully");
                    // The marker is set only after the command succeeds. The notification refresh
                    // that follows swallows its own exceptions, so it cannot turn this success
                    // into a failure.
                    TrySetBleUnlockMarker(workstationCredential);
                    await EnsureLinkNotificationVisibleAsync();
                    return new OperationResult(true, LocalizedResources.Instance["Toast.Success.Unlocked"], 3000);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to unlock workstation");
                    throw;
                }
            }, ex => OnUnlockBluetoothError(ex, supplementalBluetoothErrorHandler));

            return result;
        }

        public bool IsConnected(Guid workstationId)
        {
            return _bluetoothService.IsConnectedToDevice(workstationId);
        }

        /// <summary>
        /// Disconnects all workstations that have the specified credential assigned.
        /// </summary>
        public async Task DisconnectAllWorkstationsForCredentialAsync(string credentialId)
        {
            // Any failure while loading or filtering the workstations is logged as an error, and
            // the method does not throw.
            try
            {
                _logger.LogInformation("Disconnecting all workstations for credential {CredentialId}", credentialId);

                var allWorkstations = await _workstationAccountsService.GetAllWorkstationAccounts();
                // A workstation matches when any of its assigned credentials has exactly this id.
                var workstationsWithCredential = allWorkstations.Where(w =>
                    w.AssignedCredentials.Any(c => c.Id == credentialId)).ToList();

                if (workstationsWithCredential.Count == 0)
                {
                    _logger.LogInformation("No workstations found with credential {CredentialId}", credentialId);
                    return;
                }

                // Ids that do not parse as a GUID and workstations that are not connected are
                // skipped. Connected ones are collected first and disconnected afterwards.
                var workstationsToDisconnect = new List<Guid>();
                foreach (var ws in workstationsWithCredential)
                {
                    if (Guid.TryParse(ws.WorkstationId, out var guid) && _bluetoothService.IsConnectedToDevice(guid))
                    {
                        workstationsToDisconnect.Add(guid);
                    }
                }

                foreach (var workstationGuid in workstationsToDisconnect)
                {
                    // Each disconnect has its own try, so one failure does not stop the rest.
                    try
                    {
                        _logger.LogInformation("Disconnecting workstation {WorkstationId} for credential {CredentialId}", workstationGuid, credentialId);
                        await _bluetoothService.DisconnectAsync(workstationGuid);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to disconnect workstation {WorkstationId}", workstationGuid);
                    }
                }

                // The count is of attempted disconnects, so failed ones are included.
                _logger.LogInformation("Disconnected {Count} workstations for credential {CredentialId}", workstationsToDisconnect.Count, credentialId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disconnecting workstations for credential {CredentialId}", credentialId);
            }
        }

        /// <summary>
        /// Uses only an existing connection and never connects. A workstation without a live link
        /// fails with DeviceConnectionException.
        /// </summary>
        public async Task<OperationResult> LockWorkstationAsync(Guid workstationId)
        {
            var result = await ErrorsHandler.HandleBluetoothOperationErrors(async () =>
            {
                await _bluetoothService.InitializeAsync();

                var connection = _bluetoothService.GetConnection(workstationId);

                if (connection == null || !connection.IsConnected)
                {
                    throw new DeviceConnectionException();
                }

                _logger.LogInformation("Sending BLE PcLock for workstation {WorkstationId}", workstationId);

                BleOutgoingCommandResponse response;
                try
                {
                    // A timeout gets a second look because locking can end the link before the
                    // response arrives.
                    response = await connection.SendCommandAsync(new PcLockCommand());
                }
                catch (TimeoutException)
                {
                    // A timeout after the link already dropped is treated as success.
                    if (!_bluetoothService.IsConnectedToDevice(workstationId))
                    {
                        _logger.LogInformation("PcLock response timed out but connection is gone; treating as success (session likely locked).");
                        // Returns a success result without a message.
                        return new OperationResult(true, string.Empty, 0);
                    }
                    // A timeout while the link is still up is rethrown to ErrorsHandler and
                    // OnLockError.
                    throw;
                }

                // A null response is returned as a failure result with the no-response text
                // instead of being thrown.
                if (response == null)
                {
                    _logger.LogError("No response from device when trying to lock workstation");
                    return new OperationResult(false, LocalizedResources.Instance["Exception.PcUnlock.NoResponse"], 5000);
                }

                // The device's error message is only logged, and the user gets the generic
                // lock-failed text.
                if (!response.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        _logger.LogWarning("PcLock command failed: {ErrorMessage}", response.ErrorMessage);
                    }
                    return new OperationResult(false, LocalizedResources.Instance["Exception.PcLock.Failed"], 5000);
                }

                return new OperationResult(true, string.Empty, 0);
            }, OnLockError);

            return result;
        }

        /// <summary>
        /// Public so it can be called directly. UnlockWithVsc also calls it after a successful
        /// unlock, on the same connection.
        /// </summary>
        public async Task SendVscOfflineCodesBleUpdateAsync(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential)
        {
            var phoneId = _phoneInfoService.GetId();
            // The secret is generated on each call and is checked for null only after the phone id
            // and PIN have been fetched.
            var hotpSecret = global::Communication.Security.Hotp.GenerateSecret(20);
            // These two values are sent to the device and then stored with the secret, so both
            // sides use the same settings.
            byte maxCounts = 50;
            byte codeLength = 6;
            var updateRequestId = Guid.NewGuid().ToString();
            var pin = await _vscCredentialsService.GetPinAsync(vscCredential.Id);

            if (hotpSecret == null)
            {
                _logger.LogError("Failed to generate HOTP secret for offline codes update");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.UnknownError, "HOTP secret generation failed");
            }

            // Every call sends a fresh request id together with the credential's offline id, user
            // name, domain and the current PIN.
            var updateResponse = await connection.SendCommandAsync(new UpdateOfflineCodesCommand(updateRequestId, phoneId, vscCredential.OfflineId, hotpSecret, codeLength, maxCounts, pin, vscCredential.UserName, vscCredential.Domain));

            // A null response and a device error both throw BleWorkstationUnlockException. The
            // device's numeric error code is cast to BleCommandErrorCodes.
            if (updateResponse == null)
            {
                _logger.LogError("No response when updating offline codes");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.NoResponse, "No response from device");
            }

            if (!updateResponse.IsSuccess)
            {
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)updateResponse.ErrorCode, updateResponse.ErrorMessage);
            }

            // The new secret is stored locally only after the device confirms it, so a failed send
            // leaves the stored secret unchanged.
            await _vscCredentialsService.UpdateHotpSecret(vscCredential, hotpSecret, codeLength, maxCounts);
        }

        /// <summary>
        /// Accepts null parameters and sets the marker only when both the workstation id and the
        /// credential id are non-empty.
        /// </summary>
        private static void TrySetBleUnlockMarker(WorkstationCredentialParams workstationCredential)
        {
            var workstationId = workstationCredential?.WorkstationModel?.WorkstationId;
            var credentialId = workstationCredential?.Credential?.Id;
            if (!string.IsNullOrEmpty(workstationId) && !string.IsNullOrEmpty(credentialId))
            {
                BleWorkstationUnlockMarker.Set(credentialId, workstationId);
            }
        }

        private async Task UnlockWithPassword(BleWorkstationConnection connection, PasswordBasedWsCredentialsModel passwordCredential, string routingId = null)
        {
            var phoneName = _phoneInfoService.GetPhoneName();
            // The login field carries the user name in the credential's legacy format.
            var userName = passwordCredential.GetUserNameInLegacyFormat();
            // The password is fetched from the credentials service on every unlock.
            var password = await _passwordCredentialsService.GetPassword(passwordCredential.Id);

            // The phone name goes in the payload's first field.
            var response = await connection.SendCommandAsync(new PcUnlockWithPasswordCommand(phoneName, userName, password, routingId));

            if (response == null)
            {
                _logger.LogError("No response from device when trying to unlock workstation");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.NoResponse, "No response from device");
            }

            if (!response.IsSuccess)
            {
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)response.ErrorCode, response.ErrorMessage);
            }
        }

        private async Task UnlockWithVsc(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential, string routingId = null, bool applyVscOfflineCodesUpdateIfNeeded = true)
        {
            // The PIN and phone id are fetched on every unlock and placed in the payload's third
            // and fourth fields.
            var pin = await _vscCredentialsService.GetPinAsync(vscCredential.Id);
            var phoneId = _phoneInfoService.GetId();

            var response = await connection.SendCommandAsync(new PcUnlockWithVscCommand(vscCredential.UserName, vscCredential.Domain, pin, phoneId, routingId));

            if (response == null)
            {
                _logger.LogError("No response from device when trying to unlock workstation");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.NoResponse, "No response from device");
            }

            if (!response.IsSuccess)
            {
                // Errors are thrown before any credential state changes, so a failed unlock does
                // not update the logon time.
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)response.ErrorCode, response.ErrorMessage);
            }

            // Successful unlock
            vscCredential.LastLogonTime = DateTime.Now;

            // Update credential in database
            await _vscCredentialsService.EditVscCredentialsAsync(vscCredential);

            // This step runs after the workstation is already unlocked. If the code update throws,
            // the exception leaves UnlockWorkstationAsync, so no success result is returned and no
            // marker is set.
            if (applyVscOfflineCodesUpdateIfNeeded)
            {
                // Check if offline codes need updating.
                if (vscCredential.IsOfflinePasswordUpdateNecessary)
                {
                    await SendVscOfflineCodesBleUpdateAsync(connection, vscCredential);
                }
            }
        }

        /// <summary>
        /// Error callback for both the connect path and the unlock path; it only logs.
        /// </summary>
        private void OnError(Exception ex)
        {
            _logger.LogError(ex, "Error happened while PC BLE unlock");
        }

        private void OnLockError(Exception ex)
        {
            _logger.LogError(ex, "Error happened while PC BLE lock");
        }

        /// <summary>
        /// Logs first, then calls the caller's optional handler with the same exception.
        /// </summary>
        private void OnUnlockBluetoothError(Exception ex, Action<Exception> supplementalBluetoothErrorHandler)
        {
            OnError(ex);
            supplementalBluetoothErrorHandler?.Invoke(ex);
        }
    }
}
