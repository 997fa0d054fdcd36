/*
 * Runs the phone-side BLE workflows against a workstation: connecting, unlocking with a password
 * or VSC credential, locking, disconnecting a credential's workstations, and pushing new offline
 * codes. ConnectAndUnlockAsync marks the credential busy through the operation-state service for
 * its whole run. It connects through ConnectToWorkstationAsync when no link exists, checks the
 * link state, and may verify the SSO account before handing off to UnlockWorkstationAsync. The
 * connect, unlock and lock work runs inside ErrorsHandler.HandleBluetoothOperationErrors with a
 * logging callback, and inner try blocks log and rethrow so that handler still receives the
 * exception. A successful unlock sets the BLE unlock marker and refreshes the link notification.
 */
using Valvavan.BLE.Common.Commands;
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Helpers;
using CyneZa.Ble;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble.Commands;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Modules.Ble.Services
{
    /// <summary>
    /// PC BLE workflows for workstations.
    /// </summary>
    public class WorkstationBleOperationsService : IWorkstationBleOperationsService
    {
        private readonly BluetoothService _bluetoothService;
        private readonly IVscWsCredentialsService _vscCredentialsService;
        private readonly IPasswordBasedWsCredentialsService _passwordCredentialsService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        /// <summary>
        /// Holds busy flags per workstation and credential; ConnectAndUnlockAsync keeps a scope
        /// from it open until its using block exits.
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
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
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
        /// Asks for the notification permission while any connection exists, then refreshes the
        /// link notification. Failures are logged and do not affect the link.
        /// </summary>
        private async Task EnsureLinkNotificationVisibleAsync()
        {
            try
            {
                // Permission is requested only while at least one device is connected, but the
                // notification refresh runs in every case.
                if (_bluetoothService.GetConnectedDevices().Count > 0)
                {
                    await _notificationPermissionService.EnsureGrantedAsync();
                }

                await _linkNotificationCoordinator.RefreshAsync();
            }
            catch (Exception ex)
            {
                // Every exception from the permission request or the refresh is swallowed here.
                // Because of that, a notification problem can never turn a successful unlock or an
                // already-unlocked result into a failure.
                _logger.LogWarning(ex, "Could not refresh the foreground service notification; the link is unaffected");
            }
        }

        public async Task<OperationResult> ConnectToWorkstationAsync(Guid workstationId, CancellationToken cancellationToken = default)
        {
            // The work and OnError are handed to ErrorsHandler.HandleBluetoothOperationErrors, and
            // its OperationResult is returned unchanged. Exceptions thrown inside the lambda are
            // meant for that handler, not for the caller.
            var result = await ErrorsHandler.HandleBluetoothOperationErrors(async () =>
            {
                try
                {
                    _logger.LogInformation("Connecting to workstation {WorkstationId} (no unlock)", workstationId);

                    // The Bluetooth service is initialised before each connect attempt;
                    // UnlockWorkstationAsync and LockWorkstationAsync make the same call first.
                    await _bluetoothService.InitializeAsync();

                    var connection = await _bluetoothService.ConnectToWorkstationAsync(workstationId, cancellationToken);

                    // A connection object that comes back not connected is treated as a failure.
                    // It is thrown as DeviceConnectionException, so the error handler treats it
                    // like any other BLE error.
                    if (!connection.IsConnected)
                    {
                        throw new DeviceConnectionException();
                    }

                    _logger.LogInformation("Connected to workstation {WorkstationId}", workstationId);
                    return new OperationResult(true, string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to connect to workstation {WorkstationId}", workstationId);
                    // Rethrow after logging so the outer error handler still sees the exception.
                    throw;
                }
            }, OnError);

            return result;
        }

        public async Task<OperationResult> ConnectAndUnlockAsync(
            WorkstationCredentialParams workstationCredential,
            Action<Exception> onVerificationError = null,
            Func<ServerActionException, Task> onVerificationServerActionException = null,
            CancellationToken cancellationToken = default)
        {
            // Both the workstation model and the credential must be present. A null for either
            // one, or for the parameter object itself, throws straight to the caller, not through
            // the error handler. This happens before anything is marked busy.
            if (workstationCredential?.WorkstationModel == null || workstationCredential.Credential == null)
            {
                throw new ArgumentNullException(nameof(workstationCredential));
            }

            var workstationModel = workstationCredential.WorkstationModel;
            var credential = workstationCredential.Credential;
            // Guid.Parse throws FormatException on a malformed id, which also happens before the
            // busy scope starts.
            var workstationGuid = Guid.Parse(workstationModel.WorkstationId);

            // Keep the row "connecting/unlocking" through the whole workflow, including the
            // account-verification gate, so an abort or failure here still resets the spinner.
            using (_operationState.BeginOperation(workstationModel.WorkstationId, credential.Id))
            {
                // Connect only when no link exists; an existing link is reused and its state is
                // read directly.
                if (!_bluetoothService.IsConnectedToDevice(workstationGuid))
                {
                    _logger.LogInformation("Workstation not connected, connecting first");
                    // The public connect method reports failure as a result rather than an
                    // exception. A failed connect therefore returns from inside the using block,
                    // which still ends the busy state.
                    var connectResult = await ConnectToWorkstationAsync(workstationGuid, cancellationToken);
                    if (!connectResult.Success)
                    {
                        _logger.LogWarning("Connect failed: {ResultTitle}", connectResult.ResultTitle);
                        // A connect result with an empty title falls back to the generic
                        // connect-failed text. The connect exception is passed on in the returned
                        // result.
                        var errorMsg = string.IsNullOrEmpty(connectResult.ResultTitle)
                            ? LocalizedResources.Instance["Toast.Error.ConnectFailed"]
                            : connectResult.ResultTitle;
                        return new OperationResult(false, errorMsg, 5000, "", connectResult.Exception);
                    }
                }

                // Check link state after connection
                var linkState = _bluetoothService.GetLinkState(workstationGuid);

                // Unknown and Connecting must not fall through to the "already unlocked" toast:
                // connecting only means the BLE link is up, not that the state is known.
                if (linkState == WorkstationLinkState.Unknown || linkState == WorkstationLinkState.Connecting)
                {
                    _logger.LogWarning(
                        "Connected to workstation {WorkstationId} but cannot tell its state: {LinkState}",
                        workstationModel.WorkstationId,
                        linkState);
                    return new OperationResult(false, LocalizedResources.Instance["Toast.Error.ConnectFailed"], 5000);
                }

                // An already-unlocked link returns success without account verification and
                // without sending any unlock command, after the notification is refreshed.
                if (linkState == WorkstationLinkState.AlreadyUnlocked)
                {
                    await EnsureLinkNotificationVisibleAsync();
                    return new OperationResult(true, LocalizedResources.Instance["Toast.Info.ConnectedWorkstationAlreadyUnlocked"], 3000);
                }

                // Account verification runs only when the credential has both an SSO account id
                // and a server URL. A failed verification result is returned as is, and no unlock
                // is attempted.
                if (!string.IsNullOrEmpty(credential.V4SSOAccountId) && !string.IsNullOrEmpty(credential.ServerUrl))
                {
                    var accountVerificationResult = await _ssoAccountSynchronizationService.VerifyAccountBeforeUnlockAsync(
                        credential.V4SSOAccountId,
                        credential.ServerUrl,
                        onVerificationError,
                        onVerificationServerActionException);

                    if (!accountVerificationResult.Success)
                    {
                        return accountVerificationResult;
                    }
                }

                // UnlockWorkstationAsync calls the service's connect again and rechecks CanLogon
                // on its own. Its result, success or failure, becomes the result of this workflow.
                var unlockResult = await UnlockWorkstationAsync(workstationCredential, cancellationToken: cancellationToken);

                return unlockResult;
            }
        }

        /// <param name="applyVscOfflineCodesUpdateIfNeeded">
        /// Default true: after unlock, try BLE offline-code refresh when VSC credential marks update
        /// necessary.
        /// Pass false when an immediate offline-code BLE write should not run right after the unlock.
        /// </param>
        public async Task<OperationResult> UnlockWorkstationAsync(
            WorkstationCredentialParams workstationCredential,
            string routingId = null,
            Action<Exception> supplementalBluetoothErrorHandler = null,
            CancellationToken cancellationToken = default,
            bool applyVscOfflineCodesUpdateIfNeeded = true)
        {
            // The error callback first logs through OnError and then runs the caller's
            // supplemental handler, if one was given.
            var result = await ErrorsHandler.HandleBluetoothOperationErrors(async () =>
            {
                try
                {
                    // These checks throw inside the wrapped work. Unlike in ConnectAndUnlockAsync,
                    // a null or id-less parameter here reaches the error handler rather than the
                    // caller.
                    if (workstationCredential == null)
                    {
                        throw new ArgumentNullException(nameof(workstationCredential));
                    }

                    var workstationId = workstationCredential.WorkstationModel?.WorkstationId;
                    if (string.IsNullOrEmpty(workstationId))
                    {
                        throw new ArgumentException("Workstation ID is required", nameof(workstationCredential));
                    }

                    _logger.LogInformation("Starting BLE unlock for workstation {WorkstationId}", workstationId);

                    await _bluetoothService.InitializeAsync();

                    var workstationGuid = Guid.Parse(workstationId);
                    // Whether a link existed is sampled before connecting, because it later
                    // decides whether an already-unlocked workstation counts as success.
                    var isAlreadyConnected = _bluetoothService.IsConnectedToDevice(workstationGuid);
                    // The service's connect is called even when a link already exists. The
                    // returned connection carries the CanLogon flags that the checks below depend
                    // on.
                    var connection = await _bluetoothService.ConnectToWorkstationAsync(workstationGuid, cancellationToken);

                    if (!connection.IsConnected)
                    {
                        throw new DeviceConnectionException();
                    }

                    if (!connection.IsCanLogonKnown)
                    {
                        // CanLogon was not reported: unknown is not unlocked.
                        _logger.LogWarning(
                            "Connected to workstation {WorkstationId} but it has not reported CanLogon; not sending the unlock command",
                            workstationId);
                        throw new DeviceConnectionException();
                    }

                    // CanLogon false means the workstation is already past the lock screen, and
                    // the unlock marker is set either way. Example: on a fresh connection
                    // (isAlreadyConnected false) the result is success with the already-unlocked
                    // text and a notification refresh. On a link that already existed, the result
                    // is failure with the not-ready text and no refresh.
                    if (!connection.CanLogon)
                    {
                        _logger.LogInformation("Workstation connected but already unlocked (CanLogon=false), skipping unlock command");
                        TrySetBleUnlockMarker(workstationCredential);
                        var msg = LocalizedResources.Instance["Toast.Info.ConnectedWorkstationAlreadyUnlocked"];
                        if (isAlreadyConnected)
                        {
                            msg = LocalizedResources.Instance["Exception.PcUnlock.NotReady"];
                        }

                        var success = !isAlreadyConnected;
                        if (success)
                        {
                            await EnsureLinkNotificationVisibleAsync();
                        }

                        return new OperationResult(success, msg, 3000);
                    }

                    _logger.LogInformation("Connected to workstation, sending unlock command");

                    // The credential's runtime type picks the command: password credentials send a
                    // password unlock, and VSC credentials send the PIN unlock and may refresh
                    // offline codes. Any other type throws InvalidOperationException into the
                    // error handler.
                    if (workstationCredential.Credential is PasswordBasedWsCredentialsModel passwordCredential)
                    {
                        await UnlockWithPassword(connection, passwordCredential, routingId);
                    }
                    else if (workstationCredential.Credential is VscWsCredentialsModel vscCredential)
                    {
                        await UnlockWithVsc(connection, vscCredential, routingId, applyVscOfflineCodesUpdateIfNeeded);
                    }
                    else
                    {
                        throw new InvalidOperationException($"Unknown account type: {workstationCredential.Credential.GetType().Name}");
                    }

                    _logger.LogInformation("Workstation unlocked successfully");

                    // The marker is set only after the unlock command succeeded. A
                    // BleWorkstationUnlockException from either unlock path skips the marker, the
                    // notification refresh and the success text.
                    TrySetBleUnlockMarker(workstationCredential);

                    // Now that a link exists, make sure the guidance actually reaches the user: with
                    // notifications denied it would otherwise live only in the settings page.
                    await EnsureLinkNotificationVisibleAsync();
                    return new OperationResult(true, LocalizedResources.Instance["Toast.Success.Unlocked"], 3000);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to unlock workstation");
                    throw;
                }
            }, (ex) => OnUnlockBluetoothError(ex, supplementalBluetoothErrorHandler));

            return result;
        }

        public bool IsConnected(Guid workstationId)
        {
            // This only reads the Bluetooth service's link state; it does not initialise the
            // service or connect.
            return _bluetoothService.IsConnectedToDevice(workstationId);
        }

        /// <summary>
        /// Finds every stored workstation account that holds the credential and disconnects only
        /// those with a live link. All exceptions are logged and swallowed, so the returned task
        /// does not fault.
        /// </summary>
        public async Task DisconnectAllWorkstationsForCredentialAsync(string credentialId)
        {
            try
            {
                _logger.LogInformation("Disconnecting all workstations for credential {CredentialId}", credentialId);

                // Find all workstations that have this credential assigned
                var allWorkstations = await _workstationAccountsService.GetAllWorkstationAccounts();
                // Credential ids are matched with ordinal string equality.
                var workstationsWithCredential = allWorkstations.Where(w =>
                    w.AssignedCredentials.Any(c => c.Id == credentialId)).ToList();

                if (workstationsWithCredential.Count == 0)
                {
                    _logger.LogInformation("No workstations found with credential {CredentialId}", credentialId);
                    return;
                }

                // Filter to only connected workstations
                var workstationsToDisconnect = new System.Collections.Generic.List<Guid>();
                foreach (var ws in workstationsWithCredential)
                {
                    // Workstation ids that do not parse as a Guid are skipped silently, as are
                    // workstations with no current link.
                    if (Guid.TryParse(ws.WorkstationId, out var workstationGuid))
                    {
                        var isConnected = _bluetoothService.IsConnectedToDevice(workstationGuid);
                        if (isConnected)
                        {
                            workstationsToDisconnect.Add(workstationGuid);
                        }
                    }
                }

                // Disconnect only connected workstations
                foreach (var workstationGuid in workstationsToDisconnect)
                {
                    // Each disconnect has its own try, so one workstation failing to disconnect
                    // does not stop the rest of the loop.
                    try
                    {
                        _logger.LogInformation(
                            "Disconnecting workstation {WorkstationId} for credential {CredentialId}",
                            workstationGuid, credentialId);

                        await _bluetoothService.DisconnectAsync(workstationGuid);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to disconnect workstation {WorkstationId}", workstationGuid);
                    }
                }

                // The logged count covers every workstation attempted, including any whose
                // disconnect failed.
                _logger.LogInformation("Disconnected {Count} workstations for credential {CredentialId}",
                    workstationsToDisconnect.Count, credentialId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disconnecting workstations for credential {CredentialId}", credentialId);
            }
        }

        /// <summary>
        /// Locking needs a link that already exists. The connection is looked up, never created,
        /// and a missing or dropped connection throws DeviceConnectionException into OnLockError's
        /// handler.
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

                BleOutgoingCommandResponse deviceResponse;
                // A send that throws still counts as a successful lock when
                // PcLockOutcome.CountsAsLocked accepts the exception together with the current
                // link state and the connection's CanLogon. The exception filter is evaluated
                // before the stack unwinds. Any exception it rejects passes unchanged to the error
                // handler.
                try
                {
                    deviceResponse = await connection.SendCommandAsync(new PcLockCommand());
                }
                catch (Exception ex)
                    when (PcLockOutcome.CountsAsLocked(ex, _bluetoothService.IsConnectedToDevice(workstationId), connection.CanLogon))
                {
                    _logger.LogInformation("PcLock got no answer ({Reason}), but the link is gone or the desktop reports the lock screen; treating as success.", ex.Message);
                    return new OperationResult(true, string.Empty);
                }

                // A missing response and a failed response both return a failure result rather
                // than throwing, each with its own localized message. The device's error text is
                // only logged, never shown.
                if (deviceResponse == null)
                {
                    _logger.LogError("No response from device when trying to lock workstation");
                    return new OperationResult(false, LocalizedResources.Instance["Exception.PcUnlock.NoResponse"], 5000);
                }
                else if (!deviceResponse.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(deviceResponse.ErrorMessage))
                    {
                        _logger.LogWarning("PcLock command failed: {ErrorMessage}", deviceResponse.ErrorMessage);
                    }
                    return new OperationResult(false, LocalizedResources.Instance["Exception.PcLock.Failed"], 5000);
                }

                return new OperationResult(true, string.Empty);
            }, OnLockError);

            return result;
        }

        /// <summary>
        /// Creates a fresh HOTP secret and request id and sends them to the workstation with the
        /// phone id, offline id, PIN, user and domain. The secret, code length and count are saved
        /// locally only after the device reports success, so a failed send leaves the stored secret
        /// as it was.
        /// </summary>
        public async Task SendVscOfflineCodesBleUpdateAsync(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential)
        {
            var phoneId = _phoneInfoService.GetId();
            var hotpSecret = Communication.Security.Hotp.GenerateSecret(20);
            byte maxCounts = 50;
            byte codeLength = 6;
            var updateRequestId = Guid.NewGuid().ToString();
            var vscPin = await _vscCredentialsService.GetPinAsync(vscCredential.Id);

            // A null secret throws with the Unknown code before anything is sent; the PIN has
            // already been read at this point.
            if (hotpSecret == null)
            {
                _logger.LogError("Failed to generate HOTP secret for offline codes update");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.Unknown, "HOTP secret generation failed");
            }
            var offlineCredentialResponse = await connection.SendCommandAsync(new UpdateOfflineCodesCommand(
                updateRequestId, phoneId, vscCredential.OfflineId, hotpSecret, codeLength, maxCounts, vscPin,
                vscCredential.UserName, vscCredential.Domain));

            // Both a missing response and a device-reported failure throw
            // BleWorkstationUnlockException. In the failure case, the device's numeric error code
            // is cast directly to BleCommandErrorCodes.
            if (offlineCredentialResponse == null)
            {
                _logger.LogError("No response when updating offline codes");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.UpdateFailed, "No response from device");
            }

            if (!offlineCredentialResponse.IsSuccess)
            {
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)offlineCredentialResponse.ErrorCode, offlineCredentialResponse.ErrorMessage);
            }

            // Update local HOTP secret after successful device update
            await _vscCredentialsService.UpdateHotpSecret(vscCredential, hotpSecret, codeLength, maxCounts);
        }

        /// <summary>
        /// Sets the marker only when both the workstation id and the credential id are non-empty;
        /// otherwise it returns silently, so partial parameters never throw here.
        /// </summary>
        private static void TrySetBleUnlockMarker(WorkstationCredentialParams workstationCredential)
        {
            var wsId = workstationCredential?.WorkstationModel?.WorkstationId;
            var credentialId = workstationCredential?.Credential?.Id;
            if (string.IsNullOrEmpty(wsId) || string.IsNullOrEmpty(credentialId))
            {
                return;
            }

            BleWorkstationUnlockMarker.Set(credentialId, wsId);
        }

        /// <summary>
        /// Reads the phone name, the user name in legacy format and the stored password, then sends
        /// the password unlock with the optional routing id. Either no response or a failed
        /// response becomes a BleWorkstationUnlockException.
        /// </summary>
        private async Task UnlockWithPassword(BleWorkstationConnection connection, PasswordBasedWsCredentialsModel passwordCredential, string routingId = null)
        {
            var phoneName = _phoneInfoService.GetPhoneName();
            var userName = passwordCredential.GetUserNameInLegacyFormat();

            var password = await _passwordCredentialsService.GetPassword(passwordCredential.Id);

            var deviceResponse = await connection.SendCommandAsync(new PcUnlockWithPasswordCommand(phoneName, userName, password, routingId));

            if (deviceResponse == null)
            {
                _logger.LogError("No response from device when trying to unlock workstation");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.UpdateFailed, "No response from device");
            }
            else if (!deviceResponse.IsSuccess)
            {
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)deviceResponse.ErrorCode, deviceResponse.ErrorMessage);
            }
        }

        /// <summary>
        /// After the VSC unlock succeeds, the last logon time is saved before any offline-code
        /// update. A failing update therefore still leaves the logon recorded. Its exception then
        /// propagates out of UnlockWorkstationAsync to the error handler, which skips the marker
        /// and the success text.
        /// </summary>
        private async Task UnlockWithVsc(BleWorkstationConnection connection, VscWsCredentialsModel vscCredential, string routingId = null, bool applyVscOfflineCodesUpdateIfNeeded = true)
        {
            var vscPin = await _vscCredentialsService.GetPinAsync(vscCredential.Id);
            var phoneId = _phoneInfoService.GetId();

            var deviceResponse = await connection.SendCommandAsync(new PcUnlockWithVscCommand(
                vscCredential.UserName, vscCredential.Domain, vscPin, phoneId, routingId));

            if (deviceResponse == null)
            {
                _logger.LogError("No response from device when trying to unlock workstation");
                throw new BleWorkstationUnlockException(BleCommandErrorCodes.UpdateFailed, "No response from device");
            }
            else if (!deviceResponse.IsSuccess)
            {
                throw new BleWorkstationUnlockException((BleCommandErrorCodes)deviceResponse.ErrorCode, deviceResponse.ErrorMessage);
            }

            // The logon time is stored in the phone's local time, not UTC.
            vscCredential.LastLogonTime = DateTime.Now;
            await _vscCredentialsService.EditVscCredentialsAsync(vscCredential);

            // Offline codes are refreshed only when the caller allowed it and the credential flags
            // an update as necessary.
            if (applyVscOfflineCodesUpdateIfNeeded && vscCredential.IsOfflinePasswordUpdateNecessary)
            {
                await SendVscOfflineCodesBleUpdateAsync(connection, vscCredential);
            }
        }

        private void OnError(Exception ex)
        {
            // Used directly by the plain connect path, and through OnUnlockBluetoothError by the
            // unlock path.
            _logger.LogError(ex, "Error happened while PC BLE unlock");
        }

        private void OnLockError(Exception ex)
        {
            _logger.LogError(ex, "Error happened while PC BLE lock");
        }

        /// <summary>
        /// The error is logged before the caller's supplemental handler runs; a null handler is
        /// simply skipped.
        /// </summary>
        private void OnUnlockBluetoothError(Exception ex, Action<Exception> supplementalBluetoothErrorHandler)
        {
            OnError(ex);
            supplementalBluetoothErrorHandler?.Invoke(ex);
        }
    }
}
