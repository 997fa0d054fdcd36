/*
 * Runs a PC unlock for one stored workstation credential, from the confirmation model to the final
 * result shown to the user. GetModel wraps RunUnlock and OnSuccess as delegates. RunUnlock first
 * makes sure a password-based credential has a password, then takes either the HES path or the
 * cloud-server path, depending on IsNewServerConnectionFlow. The cloud path races a SignalR server
 * unlock against a Bluetooth unlock, then refreshes offline data for VscWsCredentialsModel
 * credentials over whichever channel won. Per-run state lives in instance fields that the entry
 * paths set before the logon helpers read them; OnSuccess binds the credential and navigates away.
 */
using Valvavan.BLE.Mobile;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Procedures;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;


namespace CyneZa.Modules.OperationsProcessors
{
    /// <summary>
    /// Keeps per-run state in mutable fields (_ssoAccount, _serverMessenger, _signalRConnection,
    /// _isBluetoothOnlyUnlockPreferred), so an instance should drive one unlock at a time; a second
    /// concurrent run would overwrite the values the first one reads.
    /// </summary>
    class PCUnlockProcessor
    {
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IPasswordBasedWsCredentialsService _accountService;
        private readonly INavigationService _navigationService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly CyneZa.Modules.SSO.Services.IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly BluetoothService _bluetoothService;
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly CyneZa.Modules.AppStartup.IServerInitializationCoordinator _serverInitializationCoordinator;
        private readonly IWorkstationBleOperationsService _workstationBleOperationsService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly ILogger _log;

        /// <summary>
        /// Set by StartUsingHes from the HES connection manager and read by the HES logon and
        /// offline-update procs; the cloud path never sets it.
        /// </summary>
        private IHesMessenger _serverMessenger;
        /// <summary>
        /// Set by StartUsingHes; its SwVaultId is passed to every HES proc, so it must be assigned
        /// before AuthWithPasswordBasedAccount or AuthWithPasswordlessAccount runs in HES mode.
        /// </summary>
        private ValvavanSSOAccountModel _ssoAccount;
        /// <summary>
        /// Assigned inside the server-unlock task in UnlockPcDifferentMethods before the auth
        /// helpers run, then reused by UpdateOfflineAuthDataUsingServer, which is reached only when
        /// the server method won and so the connection was set.
        /// </summary>
        private SignalRClientConnection _signalRConnection;
        /// <summary>
        /// Refreshed from app settings at the start of every RunUnlock, so a changed setting takes
        /// effect on the next unlock without recreating the processor.
        /// </summary>
        private bool _isBluetoothOnlyUnlockPreferred;

        public PCUnlockProcessor(
            IVscWsCredentialsService vscAuthCredentialsService,
            IPasswordBasedWsCredentialsService accountService,
            INavigationService navigationService,
            IHesConnectionsManager hesConnectionsManager,
            ISignalRConnectionService signalRConnectionService,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IPhoneInfoService phoneInfoService,
            IDiagnosticService diagnosticService,
            BluetoothService bluetoothService,
            IServerTasksExecutor serverTasksExecutor,
            IWorkstationAccountsService workstationAccountsService,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            CyneZa.Modules.AppStartup.IServerInitializationCoordinator serverInitializationCoordinator,
            IWorkstationBleOperationsService workstationBleOperationsService,
            IPopUpsManager popUpsManager,
            ILogger log)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _accountService = accountService;
            _navigationService = navigationService;
            _hesConnectionsManager = hesConnectionsManager;
            _signalRConnectionService = signalRConnectionService;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _phoneInfoService = phoneInfoService;
            _diagnosticService = diagnosticService;
            _bluetoothService = bluetoothService;
            _serverTasksExecutor = serverTasksExecutor;
            _workstationAccountsService = workstationAccountsService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _fido2CredentialsService = fido2CredentialsService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _workstationBleOperationsService = workstationBleOperationsService;
            _popUpsManager = popUpsManager;
            _log = log;
        }

        //DI constructor for sso unlock without connection to Hes or Cloud
        public PCUnlockProcessor(
            IVscWsCredentialsService vscAuthCredentialsService,
            IPasswordBasedWsCredentialsService accountService,
            INavigationService navigationService,
            IPhoneInfoService phoneInfoService,
            IDiagnosticService diagnosticService,
            BluetoothService bluetoothService,
            IServerTasksExecutor serverTasksExecutor,
            IWorkstationAccountsService workstationAccountsService,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            CyneZa.Modules.AppStartup.IServerInitializationCoordinator serverInitializationCoordinator,
            IWorkstationBleOperationsService workstationBleOperationsService,
            IPopUpsManager popUpsManager,
            ILogger log)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _accountService = accountService;
            _navigationService = navigationService;
            // This constructor leaves the HES, SignalR, SSO-account and FIDO2 services null.
            // StartUsingHes uses all of them, and StartUsingCloudServer calls the SignalR service
            // in its finally block unless IsOnlyBleUnlock is set. An instance built here therefore
            // fits only BLE-only unlocks on the cloud path, where initialization checks and the
            // server task are skipped.
            _hesConnectionsManager = null;
            _signalRConnectionService = null;
            _valvavanSSOAccountService = null;
            _phoneInfoService = phoneInfoService;
            _diagnosticService = diagnosticService;
            _bluetoothService = bluetoothService;
            _serverTasksExecutor = serverTasksExecutor;
            _workstationAccountsService = workstationAccountsService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _fido2CredentialsService = null;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _workstationBleOperationsService = workstationBleOperationsService;
            _popUpsManager = popUpsManager;
            _log = log;
        }

        /// <summary>
        /// Builds the operation shown on the confirmation page: the desktop name is the title and
        /// the localized content is formatted with the credential's DisplayLogin. The two lambdas
        /// capture unlockParams, so no unlock work happens here; it starts only when the model
        /// invokes operationTask, and OnSuccess runs through onSuccessTask.
        /// </summary>
        public GenericOperationModel GetModel(PCUnlockParams unlockParams)
        {
            return new GenericOperationModel
                (
                unlockParams.UnlockingDesktopName,
                string.Format(LocalizedResources.Instance["Label.UnlockConfirmationPage.Content"], unlockParams.WsCredentials.DisplayLogin),
                operationTask: () => RunUnlock(unlockParams),
                onSuccessTask: async () => await OnSuccess(unlockParams)
                );
        }

        /// <summary>
        /// Entry point of the unlock. It reads the Bluetooth preference, completes a missing
        /// password, and then dispatches to the HES or cloud flow, returning that flow's result
        /// unchanged.
        /// </summary>
        private async Task<OperationResult> RunUnlock(PCUnlockParams unlockParams)
        {
            // Defaults to false when the setting was never stored, which keeps the server attempt
            // enabled.
            _isBluetoothOnlyUnlockPreferred = AppSettings.Get(Defines.BLE_ONLY_PC_UNLOCK, false);
            // If the account was added from workstation info and has no password, ask the user for one
            // and store it before even trying to wake the workstation over Bluetooth.
            bool hasPassword = await EnsurePasswordAsync(unlockParams);
            if (!hasPassword)
            {
                // A cancelled password prompt ends the run here as a failed result with a 5000 ms
                // display and an empty description, before any server or Bluetooth contact.
                return new OperationResult(
                    success: false,
                    resultTitle: LocalizedResources.Instance["Exception.Operation.Canceled"],
                    resultDisplayTimeout: 5000,
                    resultDescription: "");
            }
            // IsNewServerConnectionFlow decides the transport for the whole run: true uses the
            // cloud server with SignalR plus optional Bluetooth, false uses the HES messenger
            // only.
            if (unlockParams.IsNewServerConnectionFlow)
            {
                return await StartUsingCloudServer(unlockParams);
            }
            else
            {
                return await StartUsingHes(unlockParams);
            }
        }

        /// <summary>
        /// Tells apart a Bluetooth-only run forced by the user setting from one the caller
        /// requested. With the preference on and IsOnlyBleUnlock false this returns true; with both
        /// true it returns false, so the "Bluetooth-only mode" note is appended only when the
        /// setting caused the server path to be skipped.
        /// </summary>
        private bool IsBluetoothForcedByPreference(PCUnlockParams unlockParams)
        {
            return _isBluetoothOnlyUnlockPreferred && !unlockParams.IsOnlyBleUnlock;
        }

        // Returns true when the credential has a usable password (set already or collected now).
        // Password-based accounts added from a workstation info frame often lack a password.
        private async Task<bool> EnsurePasswordAsync(PCUnlockParams unlockParams)
        {
            // Nothing to ask when the parameters already report a password, whatever the
            // credential type.
            if (unlockParams.HasPassword)
                return true;

            if (unlockParams.WsCredentials is not PasswordBasedWsCredentialsModel account)
                return true; // passwordless (VSC) accounts don't use a password

            _log.LogInformation("Account {CredentialId} has no password; prompting to complete it before unlock", account.Id);

            // A null or empty string from the popup is treated as the user cancelling, and the
            // unlock is aborted.
            string password = await _popUpsManager.ShowSetPasswordPopupAsync(account.DisplayLogin);
            if (string.IsNullOrEmpty(password))
            {
                _log.LogInformation("Set-password prompt cancelled; aborting unlock for {CredentialId}", account.Id);
                return false;
            }

            // The password is stored through the account service before the unlock, because
            // AuthWithPasswordBasedAccount reads it back with GetPassword rather than from the
            // model. Setting it on the model as well keeps the object passed to the Bluetooth
            // unlock in step.
            account.Password = password;
            await _accountService.SetPasswordAsync(account.Id, password);
            _log.LogInformation("Password set for account {CredentialId}; proceeding with unlock", account.Id);
            return true;
        }

        /// <summary>
        /// Binds the credential to the unlocking workstation after a successful unlock, only for
        /// shared credentials or when the parameters ask for binding. Any exception is logged and
        /// swallowed, so a binding failure never stops the navigation that OnSuccess performs next.
        /// </summary>
        private async Task AssignCredentialToWorkstationIfNeeded(PCUnlockParams unlockParams)
        {
            try
            {
                if (unlockParams.WsCredentials.IsSharedCredentials || unlockParams.NeedsWorkstationBinding)
                {
                    _log.LogInformation(
                        "Assigning credential id {CredentialId}, user {User}, to desktop {DesktopName} (workstation id {WorkstationId}); shared {IsShared}, bindingAvailable {NeedsBinding}",
                        unlockParams.WsCredentials.Id,
                        unlockParams.WsCredentials.DisplayLogin,
                        unlockParams.UnlockingDesktopName ?? "",
                        unlockParams.UnlockingWorkstationId,
                        unlockParams.WsCredentials.IsSharedCredentials,
                        unlockParams.NeedsWorkstationBinding);
                    await _workstationAccountsService.AssignCredentialToWorkstation(
                        unlockParams.UnlockingWorkstationId,
                        unlockParams.UnlockingDesktopName,
                        unlockParams.WsCredentials.Id);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error assigning credential to workstation");
            }
        }

        /// <summary>
        /// HES flow: resolve the SSO account and its messenger, authenticate with the
        /// credential-specific proc, refresh offline codes for VscWsCredentialsModel credentials,
        /// then release the HES connection. Exceptions thrown inside the lambda go to
        /// HandleHesServerOperationErrors, with OnError as the logging callback.
        /// </summary>
        private async Task<OperationResult> StartUsingHes(PCUnlockParams unlockParams)
        {
            return await ErrorsHandler.HandleHesServerOperationErrors(
                async () =>
                {
                    _log.LogInformation(
                        "Started PC unlock procedure with HES server; desktop {DesktopName}, user {User}, workstation id {WorkstationId}, server {ServerUrl}",
                        unlockParams.UnlockingDesktopName ?? "",
                        unlockParams.WsCredentials.DisplayLogin,
                        unlockParams.UnlockingWorkstationId,
                        unlockParams.WsCredentials.ServerUrl);

                    // A missing SSO account throws a LocalizationException keyed to the
                    // authorization toast, which leaves the lambda through the HES error handler
                    // instead of continuing with a null account.
                    _ssoAccount = await _valvavanSSOAccountService.GetByIdOrNull(unlockParams.WsCredentials.V3SSOAccountId) ?? throw new LocalizationException("Toast.Error.Authorization");
                    _serverMessenger = await _hesConnectionsManager.GetServerMessenger(_ssoAccount);
                    bool isAuthSuccess = false;
                    // Starts as true so that password-based credentials, and VscWsCredentialsModel
                    // credentials that need no offline update, are judged on authentication alone.
                    bool isUpdateDataSuccess = true;
                    var workstationId = unlockParams.UnlockingWorkstationId;

                    if (unlockParams.WsCredentials is VscWsCredentialsModel vscAuthCredentials)
                    {
                        isAuthSuccess = await AuthWithPasswordlessAccount(
                            vscAuthCredentials,
                            unlockParams.IsNewServerConnectionFlow,
                            workstationId,
                            unlockParams.UnlockingDesktopName,
                            unlockParams.WorkstationConnectionId,
                            unlockParams.RoutingId);

                        if (isAuthSuccess)
                        {
                            vscAuthCredentials.LastLogonTime = DateTime.Now;
                            await _vscAuthCredentialsService.EditVscCredentialsAsync(vscAuthCredentials);

                            // Offline codes are refreshed only after a successful logon and only
                            // when the credential reports that an update is needed; the status
                            // message tells the user why the operation is taking longer.
                            if (vscAuthCredentials.IsOfflinePasswordUpdateNecessary)
                            {
                                var phoneId = _phoneInfoService.GetId();
                                OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.UnlockConfirmationPage.OfflineCodesUpdating"]);
                                var updateAuthDataUsingHesProc = new UpdateOfflineAuthDataUsingHesProc(workstationId, _vscAuthCredentialsService, _serverMessenger);
                                // The proc receives the workstation id, the credential service and
                                // the messenger from this run. Its boolean result feeds both the
                                // result title and the display timeout.
                                isUpdateDataSuccess = await updateAuthDataUsingHesProc.Run(vscAuthCredentials, _ssoAccount.SwVaultId, phoneId);
                            }
                        }
                    }
                    else if (unlockParams.WsCredentials is PasswordBasedWsCredentialsModel accountModel)
                    {
                        isAuthSuccess = await AuthWithPasswordBasedAccount(
                            accountModel,
                            unlockParams.UnlockingWorkstationId,
                            unlockParams.UnlockingDesktopName,
                            unlockParams.IsNewServerConnectionFlow,
                            unlockParams.WorkstationConnectionId,
                        unlockParams.RoutingId);
                    }

                    // See GetProcResultString for how the pair of flags maps to a title; for
                    // example, auth true and update false gives the "unlocked without offline
                    // codes updating" label.
                    string resultStr = GetProcResultString(isAuthSuccess, isUpdateDataSuccess);
                    if (isAuthSuccess)
                    {
                        // The rollback handling runs only after a successful logon, keyed by the
                        // credential's V3 account id and server URL.
                        await _fido2CredentialsService.HandleV4ServerRollbackAsync(
                            unlockParams.WsCredentials.V3SSOAccountId,
                            unlockParams.WsCredentials.ServerUrl);
                    }

                    // Closes the HES connection for this server URL and account once the result
                    // has been computed on the normal path through the lambda.
                    await _hesConnectionsManager.RemoveConnection(unlockParams.WsCredentials.ServerUrl, unlockParams.WsCredentials.V3SSOAccountId);
                    // Display timeout is 3000 ms only when both logon and offline update
                    // succeeded; any failure gets 5000 ms. The non-short-circuit & on two bools
                    // gives the same value as &&.
                    return new OperationResult(
                        success: isAuthSuccess,
                        resultTitle: resultStr,
                        resultDisplayTimeout: isUpdateDataSuccess & isAuthSuccess ? 3000 : 5000);
                },
                OnError);
        }

        /// <summary>
        /// Cloud flow. The order of steps is: wait for server initialization, verify the account
        /// when it has a V4 id and server URL, race the unlock methods, refresh offline data over
        /// the winning channel, then build the result. The finally block stops the SignalR
        /// connection on every exit, early returns included, unless the run is BLE-only.
        /// </summary>
        private async Task<OperationResult> StartUsingCloudServer(PCUnlockParams unlockParams)
        {
            try
            {
                // Ensure server-side initialization is complete before sending the unlock request.
                // Returns true immediately if this is a BLE-only unlock or the credential has no account.
                bool serverReady = await EnsureServerInitializedForUnlockAsync(unlockParams);
                if (!serverReady)
                    return AbortWhenServerInitRequiresUpdate();

                // Verification is skipped when either the V4 account id or the server URL is
                // empty, for example for credentials not linked to a cloud account.
                if (!string.IsNullOrEmpty(unlockParams.WsCredentials.V4SSOAccountId) && !string.IsNullOrEmpty(unlockParams.WsCredentials.ServerUrl))
                {
                    var verifyResult = await _ssoAccountSynchronizationService.VerifyAccountBeforeUnlockAsync(
                        unlockParams.WsCredentials.V4SSOAccountId,
                        unlockParams.WsCredentials.ServerUrl,
                        ex => OnError(ex),
                        ex => OnServerActionException(ex, unlockParams.WsCredentials.V4SSOAccountId));
                    // A failed verification result is returned exactly as the synchronization
                    // service built it, and no unlock attempt is made.
                    if (!verifyResult.Success)
                        return verifyResult;
                }

                bool isUpdateDataSuccess = true;
                // Left null on success so that GetProcResultString falls back to the generic
                // "Failed" label only when no specific failure title was captured.
                string errorMessage = null;
                var workstationId = unlockParams.UnlockingWorkstationId;

                var unlockResult = await UnlockPcDifferentMethods(unlockParams, unlockParams.WsCredentials);
                if (!unlockResult.OperationResult.Success)
                    errorMessage = unlockResult.OperationResult.ResultTitle;

                // Only VscWsCredentialsModel credentials that actually unlocked get an
                // offline-data refresh, and it goes over the channel recorded in
                // unlockResult.UnlockMethod.
                if (unlockParams.WsCredentials is VscWsCredentialsModel vscAuthCredentials && unlockResult.OperationResult.Success)
                {
                    var offlineDataUpdateResult = await UpdateOfflinePLAuthDataForCloudServer(
                        vscAuthCredentials,
                        workstationId,
                        unlockParams.WorkstationConnectionId,
                        unlockResult.UnlockMethod,
                        unlockParams.UnlockingDesktopName);

                    // A null result means the method was neither Server nor Bluetooth, and the
                    // update flag stays true.
                    if (offlineDataUpdateResult != null)
                        isUpdateDataSuccess = offlineDataUpdateResult.Success;

                    // On failure the update result's title replaces any earlier error message,
                    // though GetProcResultString ignores it when the unlock itself succeeded.
                    if (!isUpdateDataSuccess)
                        errorMessage = offlineDataUpdateResult.ResultTitle;
                }

                // A successful Bluetooth unlock keeps its own title; a server success uses the
                // generic success label, because preferredSuccessTitle stays null.
                var preferredSuccessTitle = (unlockResult.UnlockMethod == UnlockMethod.Bluetooth && unlockResult.OperationResult.Success)
                    ? unlockResult.OperationResult.ResultTitle
                    : null;

                // Worked cases: unlock ok and update ok gives the Bluetooth title or "Success";
                // unlock ok and update failed gives the "unlocked without offline codes updating"
                // label; unlock failed gives the failed method's title, or "Failed" when that
                // title was null.
                string resultStr = GetProcResultString(unlockResult.OperationResult.Success, isUpdateDataSuccess, errorMessage, preferredSuccessTitle);
                // When the offline update failed, the unlock result's description is dropped so it
                // does not contradict the partial-success title.
                string resultDescription = isUpdateDataSuccess
                    ? unlockResult.OperationResult.ResultDescription
                    : string.Empty;

                // Only a failure while the user setting forced Bluetooth gets the extra note
                // explaining that the server was not tried.
                if (!unlockResult.OperationResult.Success && IsBluetoothForcedByPreference(unlockParams))
                {
                    resultDescription = AppendBluetoothOnlyModeNote(resultDescription);
                }

                return new OperationResult(
                    success: unlockResult.OperationResult.Success,
                    resultTitle: resultStr,
                    resultDisplayTimeout: (isUpdateDataSuccess && unlockResult.OperationResult.Success) ? 3000 : 5000,
                    resultDescription: resultDescription);
            }
            finally
            {
                // For BLE-only runs no SignalR connection was opened by this flow, so there is
                // nothing to stop.
                if (!unlockParams.IsOnlyBleUnlock)
                    await _signalRConnectionService.StopSignalRConnection(unlockParams.WsCredentials.ServerUrl, unlockParams.WsCredentials.V4SSOAccountId);
            }
        }

        /// <summary>
        /// Logs on through either the cloud proc (SignalR) or the HES proc (messenger), depending
        /// on the flow. Success and failure are tracked as diagnostic events, and exceptions are
        /// rethrown after tracking so the caller's error handler still receives them.
        /// </summary>
        private async Task<bool> AuthWithPasswordBasedAccount(
            PasswordBasedWsCredentialsModel accountModel,
            string unlockingWorkstationId,
            string unlockingDesktopName,
            bool isNewServerConnectionFlow,
            string workstationConnectionId,
            string routingId)
        {
            try
            {
                _log.LogInformation(
                    "Started PC unlock procedure with password-based account; user {User}, desktop {DesktopName}, workstation id {WorkstationId}, server {ServerUrl}",
                    accountModel.DisplayLogin,
                    unlockingDesktopName ?? "",
                    unlockingWorkstationId,
                    accountModel.ServerUrl);

                // In the cloud flow the account's pending server tasks are executed and awaited
                // before the password is read and sent.
                if (isNewServerConnectionFlow)
                    await _serverTasksExecutor.ExecuteServerTasksForSingleAccountAsync(false, accountModel.V4SSOAccountId);

                string password = await _accountService.GetPassword(accountModel.Id);
                bool authWithPasswordSuccess = false;

                // The cloud proc receives the user name in legacy format plus connection and
                // routing ids. The HES proc receives the plain UserName, the workstation id and
                // the vault id of _ssoAccount.
                if (isNewServerConnectionFlow)
                {
                    string userName = accountModel.GetUserNameInLegacyFormat();
                    var pcLogonWithPasswordUsingCloudServer = new PcLogonWithPasswordUsingCloudServerProc(_signalRConnection);
                    authWithPasswordSuccess = await pcLogonWithPasswordUsingCloudServer.Run(userName, password, workstationConnectionId, routingId);
                }
                else
                {
                    var pcLogonWithPasswordUsingHes = new PcLogonWithPasswordUsingHesProc(unlockingWorkstationId, _serverMessenger);
                    authWithPasswordSuccess = await pcLogonWithPasswordUsingHes.Run(accountModel.UserName, password, _ssoAccount.SwVaultId);
                }

                _log.LogInformation(
                    "Finished PC unlock procedure (password-based); user {User}, desktop {DesktopName}, workstation id {WorkstationId}, success {Success}",
                    accountModel.DisplayLogin,
                    unlockingDesktopName ?? "",
                    unlockingWorkstationId,
                    authWithPasswordSuccess);
                _diagnosticService.TrackEvent(authWithPasswordSuccess ? "SuccessfulPBUnlock" : "FailedPBUnlock");
                return authWithPasswordSuccess;
            }
            catch
            {
                // Counts the failure before rethrowing, so an exception is tracked exactly once
                // here and then handled upstream.
                _diagnosticService.TrackEvent("FailedPBUnlock");
                throw;
            }
        }

        /// <summary>
        /// Passwordless counterpart of AuthWithPasswordBasedAccount for VscWsCredentialsModel
        /// credentials. It picks the cloud or HES proc the same way, passes the phone id to either
        /// one, and tracks the SuccessfulPLUnlock or FailedPLUnlock events.
        /// </summary>
        private async Task<bool> AuthWithPasswordlessAccount(
            VscWsCredentialsModel vscAuthCredentials,
            bool isNewServerConnectionFlow,
            string workstationId,
            string unlockingDesktopName,
            string workstationConnectionId,
            string routingId)
        {
            try
            {
                _log.LogInformation(
                    "Started passwordless PC unlock procedure; user {User}, desktop {DesktopName}, workstation id {WorkstationId}, server {ServerUrl}",
                    vscAuthCredentials.UserName,
                    unlockingDesktopName ?? "",
                    workstationId,
                    vscAuthCredentials.ServerUrl);

                var phoneId = _phoneInfoService.GetId();
                bool isSuccess = false;

                if (isNewServerConnectionFlow)
                {
                    var passwordlessPcLogonUsingCloudServer = new PassworlessPcLogonUsingCloudServerProc(_vscAuthCredentialsService, _signalRConnection);
                    isSuccess = await passwordlessPcLogonUsingCloudServer.Run(vscAuthCredentials, workstationConnectionId, phoneId, routingId);
                }
                else
                {
                    var passworlessPcLogonUsingHes = new PassworlessPcLogonUsingHesProc(workstationId, _vscAuthCredentialsService, _serverMessenger);
                    isSuccess = await passworlessPcLogonUsingHes.Run(vscAuthCredentials, _ssoAccount.SwVaultId, phoneId);
                }

                _log.LogInformation(
                    "Finished PC unlock procedure (passwordless); user {User}, desktop {DesktopName}, workstation id {WorkstationId}, success {Success}",
                    vscAuthCredentials.UserName,
                    unlockingDesktopName ?? "",
                    workstationId,
                    isSuccess);
                _diagnosticService.TrackEvent(isSuccess ? "SuccessfulPLUnlock" : "FailedPLUnlock");
                return isSuccess;
            }
            catch
            {
                _diagnosticService.TrackEvent("FailedPLUnlock");
                throw;
            }
        }

        /// <summary>
        /// Runs up to two unlock attempts in parallel and returns the first success, or a failure
        /// chosen by rule. The server attempt is added when Bluetooth is not forced, and the
        /// Bluetooth attempt whenever a workstation id is known. Each result is tagged with its
        /// UnlockMethod so the caller can pick the offline-update channel.
        /// </summary>
        private async Task<PcUnlockResult> UnlockPcDifferentMethods(PCUnlockParams unlockParams, WsBaseCredentialsModel accountBaseModel)
        {
            string workstationId = unlockParams.UnlockingWorkstationId;
            List<Task<PcUnlockResult>> tasks = new List<Task<PcUnlockResult>>();

            // When true, the server task below is never created, so a BLE-only run makes no
            // SignalR contact.
            bool isBluetoothEnabledForUnlock = unlockParams.IsOnlyBleUnlock || IsBluetoothForcedByPreference(unlockParams);

            if (!isBluetoothEnabledForUnlock)
            {
                // Task.Run starts the server attempt on the thread pool at once.
                // HandleCloudServerOperationErrors turns its exceptions into an OperationResult,
                // so the task yields a tagged result through OnError and OnServerActionException
                // rather than faulting.
                var serverUnlockTask = Task.Run(async () =>
                {
                    string cloudAccountId = unlockParams.WsCredentials.V4SSOAccountId;
                    var operationResult = await ErrorsHandler.HandleCloudServerOperationErrors(
                        async () =>
                        {
                            // Opens or reuses the SignalR connection for this server URL and
                            // account, and stores it in the shared field that the cloud procs and
                            // UpdateOfflineAuthDataUsingServer read.
                            _signalRConnection = await _signalRConnectionService.GetOrCreateSignalRConnection(
                                unlockParams.WsCredentials.ServerUrl,
                                unlockParams.WsCredentials.V4SSOAccountId);

                            bool isSuccess = false;
                            if (accountBaseModel is PasswordBasedWsCredentialsModel accountModel)
                            {
                                isSuccess = await AuthWithPasswordBasedAccount(
                                    accountModel,
                                    unlockParams.UnlockingWorkstationId,
                                    unlockParams.UnlockingDesktopName,
                                    unlockParams.IsNewServerConnectionFlow,
                                    unlockParams.WorkstationConnectionId,
                                    unlockParams.RoutingId);
                            }
                            else if (accountBaseModel is VscWsCredentialsModel vscAuthCredentials)
                            {
                                isSuccess = await AuthWithPasswordlessAccount(
                                    vscAuthCredentials,
                                    unlockParams.IsNewServerConnectionFlow,
                                    workstationId,
                                    unlockParams.UnlockingDesktopName,
                                    unlockParams.WorkstationConnectionId,
                                    unlockParams.RoutingId);
                            }

                            return new OperationResult(
                                success: isSuccess,
                                resultTitle: isSuccess ? LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"] : LocalizedResources.Instance["Label.ProgressIndicatorPage.Failed"],
                                resultDisplayTimeout: isSuccess ? 3000 : 5000);
                        },
                        exception => OnError(exception),
                        exception => OnServerActionException(exception, cloudAccountId));
                    return new PcUnlockResult(operationResult, UnlockMethod.Server);
                });
                tasks.Add(serverUnlockTask);
            }

            // With Bluetooth required but no workstation id, no attempt can run at all, so the
            // call fails immediately with the "BLE unavailable" title and description. This also
            // guarantees the task list below is never empty.
            if (string.IsNullOrEmpty(workstationId) && isBluetoothEnabledForUnlock)
            {
                return new PcUnlockResult(
                    new OperationResult(
                        false,
                        LocalizedResources.Instance["PCUnlock.Failed.BleUnavailable.Title"],
                        5000,
                        LocalizedResources.Instance["PCUnlock.Failed.BleUnavailable.Description"]),
                    UnlockMethod.Bluetooth);
            }

            // Bluetooth is tried for every run that knows the workstation id, including
            // server-enabled runs, where it races the server attempt.
            if (!String.IsNullOrEmpty(workstationId))
            {
                var bleUnlockTask = Task.Run(() => UnlockPcWithBle(unlockParams));
                tasks.Add(bleUnlockTask);
            }

            // The list holds one or two tasks. For example, if the server attempt fails after 2 s
            // and Bluetooth succeeds after 5 s, the first result is the server failure and the
            // Bluetooth success is returned after waiting for it.
            var firstCompletedTask = await Task.WhenAny<PcUnlockResult>(tasks);
            PcUnlockResult firstResult = await firstCompletedTask;
            // A success returns at once; the other task, if any, keeps running and is neither
            // awaited nor cancelled here.
            if (firstResult.OperationResult.Success)
                return firstResult;

            var otherTasksResults = tasks.Where(t => t != firstCompletedTask).ToList();
            if (otherTasksResults.Count > 0)
            {

                // Waits for the remaining attempt only because the first one failed.
                var secondResult = await otherTasksResults.First();
                if (secondResult.OperationResult.Success)
                    return secondResult;

                // If one method returned a server failure and another returned BLE failure,
                // surface the server failure status to the user.
                var preferredFailure = new[] { firstResult, secondResult }
                    .FirstOrDefault(r => r.UnlockMethod == UnlockMethod.Server);
                // Two tasks can only be one Server and one Bluetooth attempt, so this always picks
                // the server failure.
                return preferredFailure;
            }

            // Reached when only one attempt ran and it failed.
            return firstResult;
        }

        /// <summary>
        /// Bluetooth attempt. It logs the credential kind, builds a workstation model from the id
        /// and desktop name, and lets the BLE operations service carry out the unlock with the
        /// credential. The service's result is passed through, tagged as Bluetooth.
        /// </summary>
        private async Task<PcUnlockResult> UnlockPcWithBle(PCUnlockParams unlockParams)
        {
            var workstationId = unlockParams.UnlockingWorkstationId;

            if (unlockParams.WsCredentials is PasswordBasedWsCredentialsModel accountModel)
            {
                _log.LogInformation(
                    "Unlocking via BLE; user {User}, desktop {DesktopName}, workstation id {WorkstationId}",
                    accountModel.UserName,
                    unlockParams.UnlockingDesktopName ?? "",
                    workstationId);
                // The returned task is not awaited, so the Bluetooth unlock does not wait for the
                // server tasks to finish.
                _serverTasksExecutor.ExecuteServerTasksForSingleAccountAsync(false, accountModel.V4SSOAccountId);
            }
            else if (unlockParams.WsCredentials is VscWsCredentialsModel vscAuthCredentials)
            {
                _log.LogInformation(
                    "Unlocking via BLE (passwordless); user {User}, desktop {DesktopName}, workstation id {WorkstationId}",
                    vscAuthCredentials.UserName,
                    unlockParams.UnlockingDesktopName ?? "",
                    workstationId);
            }

            // A null desktop name becomes an empty string, so the BLE service always receives a
            // non-null DesktopName.
            var workstationParam = new WorkstationAccountModel()
            {
                WorkstationId = workstationId,
                DesktopName = unlockParams.UnlockingDesktopName ?? string.Empty,
            };

            var credentialParams = new WorkstationCredentialParams(unlockParams.WsCredentials, workstationParam);

            var res = await _workstationBleOperationsService.UnlockWorkstationAsync(
                credentialParams,
                unlockParams.RoutingId,
                ex => _diagnosticService.TrackError(ex));
            return new PcUnlockResult(res, UnlockMethod.Bluetooth);
        }

        /// <summary>
        /// Chooses the offline-data channel from the method that unlocked the PC. It returns null
        /// for any other method, which the caller reads as "no update attempted".
        /// </summary>
        private async Task<OperationResult> UpdateOfflinePLAuthDataForCloudServer(VscWsCredentialsModel vscAuthCredentials, string workstationId, string workstationConnectionId, UnlockMethod method, string desktopDisplayName = null)
        {
            if (method == UnlockMethod.Server)
            {
                return await UpdateOfflineAuthDataUsingServer(vscAuthCredentials, workstationConnectionId);
            }
            else if (method == UnlockMethod.Bluetooth)
            {
                return await UpdateOfflineAuthDataUsingBluetooth(vscAuthCredentials, workstationId, desktopDisplayName);
            }
            return null;
        }

        /// <summary>
        /// Server channel: records the last logon time, then, when needed, sends fresh offline
        /// codes through the SignalR connection set during the server unlock. Errors are converted
        /// to a result by the cloud error handler, and server-action errors are also passed to
        /// account synchronization.
        /// </summary>
        private Task<OperationResult> UpdateOfflineAuthDataUsingServer(VscWsCredentialsModel vscAuthCredentials, string workstationConnectionId)
        {
            var accountId = vscAuthCredentials.V4SSOAccountId;
            return ErrorsHandler.HandleCloudServerOperationErrors(
                async () =>
                {
                    //update last logon
                    vscAuthCredentials.LastLogonTime = DateTime.Now;
                    // The logon time is persisted before any offline update, so it is saved even
                    // when the update then fails.
                    await _vscAuthCredentialsService.EditVscCredentialsAsync(vscAuthCredentials);

                    bool isUpdateDataSuccess = true;
                    if (vscAuthCredentials.IsOfflinePasswordUpdateNecessary)
                    {
                        var phoneId = _phoneInfoService.GetId();
                        OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.UnlockConfirmationPage.OfflineCodesUpdating"]);
                        var updateOfflineAuthDataUsingServerProc = new UpdateOfflineAuthDataUsingCloudServerProc(_vscAuthCredentialsService, _signalRConnection);
                        isUpdateDataSuccess = await updateOfflineAuthDataUsingServerProc.Run(vscAuthCredentials, workstationConnectionId, phoneId);
                    }
                    // The title is always the generic error label; StartUsingCloudServer reads it
                    // only when Success is false.
                    return new OperationResult(
                        success: isUpdateDataSuccess,
                        resultTitle: LocalizedResources.Instance["Exception.Generic"],
                        resultDisplayTimeout: 5000);
                },
                exception => OnError(exception),
                exception => OnServerActionException(exception, accountId));
        }

        /// <summary>
        /// Bluetooth channel: records the last logon time, then, when offline codes need
        /// refreshing, connects to the workstation through its saved BLE device id and sends them.
        /// Exceptions go to HandleBluetoothOperationErrors with OnError.
        /// </summary>
        private Task<OperationResult> UpdateOfflineAuthDataUsingBluetooth(VscWsCredentialsModel vscAuthCredentials, string workstationId, string desktopDisplayName = null)
        {
            return ErrorsHandler.HandleBluetoothOperationErrors(
                async () =>
                {
                    //update last logon
                    vscAuthCredentials.LastLogonTime = DateTime.Now;
                    await _vscAuthCredentialsService.EditVscCredentialsAsync(vscAuthCredentials);

                    if (vscAuthCredentials.IsOfflinePasswordUpdateNecessary) // is vsc account (not password based)
                    {
                        // Guid.Parse throws a FormatException for an id that is not a GUID; that
                        // exception goes to the Bluetooth error handler. This path runs only after
                        // a Bluetooth unlock, which requires a non-empty workstation id.
                        Guid workstationIdGuid = Guid.Parse(workstationId);
                        BleWorkstationConnection blWsConnection = await WorkstationBleConnectHelper.ConnectWithSavedBleDeviceIdAsync(
                            _bluetoothService, _workstationAccountsService, workstationIdGuid);
                        OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.UnlockConfirmationPage.OfflineCodesUpdating"]);
                        await _workstationBleOperationsService.SendVscOfflineCodesBleUpdateAsync(blWsConnection, vscAuthCredentials);
                    }

                    _log.LogInformation(
                        "Finished offline data update via Bluetooth; user {User}, desktop {DesktopName}, workstation id {WorkstationId}, success {Success}",
                        vscAuthCredentials.UserName,
                        desktopDisplayName ?? "",
                        workstationId,
                        true);

                    // Any run that gets this far is a success with an empty title and a zero
                    // timeout; the caller uses only Success from this result.
                    return new OperationResult(
                        success: true,
                        resultTitle: string.Empty,
                        resultDisplayTimeout: 0);
                },
                exception => OnError(exception));
        }

        /// <summary>
        /// Appends the localized Bluetooth-only note on a new line. For example, a description "D"
        /// becomes "D" + newline + note, and an empty or whitespace description becomes just the
        /// note.
        /// </summary>
        private static string AppendBluetoothOnlyModeNote(string description)
        {
            string note = LocalizedResources.Instance["PCUnlock.Failed.BluetoothOnlyModeEnabled"];
            if (!string.IsNullOrWhiteSpace(description))
                return description + Environment.NewLine + note;
            return note;
        }

        /// <summary>
        /// Maps the two flags to a title. Both true gives preferredSuccessTitle when it is
        /// non-blank, otherwise the "Success" label. Auth true with update false gives the
        /// "unlocked without offline codes updating" label. Auth false gives errorMessage whatever
        /// the update flag is, and a null errorMessage becomes the "Failed" label.
        /// </summary>
        private string GetProcResultString(bool isAuthSuccess, bool isUpdateDataSuccess, string errorMessage = null, string preferredSuccessTitle = null)
        {
            if (errorMessage == null)
                errorMessage = LocalizedResources.Instance["Label.ProgressIndicatorPage.Failed"];
            string resultStr;
            if (isUpdateDataSuccess)
            {
                resultStr = isAuthSuccess ? (!string.IsNullOrWhiteSpace(preferredSuccessTitle) ? preferredSuccessTitle : LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"]) : errorMessage;
            }
            else
            {
                resultStr = isAuthSuccess ? LocalizedResources.Instance["Label.UnlockConfirmationPage.UnlockedWithoutOfflineCodesUpdating"] : errorMessage;
            }
            return resultStr;
        }

        /// <summary>
        /// Shared error callback for all error handlers here: it logs the exception and sends it to
        /// diagnostics, and does not decide the result.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to unlock PC");
            _diagnosticService.TrackError(ex);
        }

        /// <summary>
        /// Logs the server action error and forwards it to account synchronization when an account
        /// id is known; with a null or empty id it completes with false without calling the
        /// service.
        /// </summary>
        private Task<bool> OnServerActionException(ServerActionException ex, string accountId)
        {
            _log.LogError(ex, "Server action exception when trying to unlock PC for account {AccountId}", accountId);
            if (!string.IsNullOrEmpty(accountId))
                return _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
            return Task.FromResult(false);
        }

        /// <summary>
        /// Binding runs before navigation. Because AssignCredentialToWorkstationIfNeeded swallows
        /// its own errors, navigation to the workstations tab is attempted even when binding fails.
        /// </summary>
        private async Task OnSuccess(PCUnlockParams unlockParams)
        {
            await AssignCredentialToWorkstationIfNeeded(unlockParams);
            await _navigationService.NavigateToTab(TabPages.Workstations);
        }

        // Ensures server-side initialization is complete before sending an unlock, logon, or
        // offline-code-update request. For BLE-only unlocks the server is not involved, so we skip.
        private async Task<bool> EnsureServerInitializedForUnlockAsync(PCUnlockParams unlockParams)
        {
            if (unlockParams.IsOnlyBleUnlock)
                return true;

            // The null-conditional access makes a missing credential behave like one without a V4
            // account, so no check is made.
            var accountId = unlockParams.WsCredentials?.V4SSOAccountId;
            if (string.IsNullOrEmpty(accountId))
                return true;

            bool ready = await _serverInitializationCoordinator.EnsureInitializedAsync(accountId);
            return ready;
        }

        /// <summary>
        /// Failure result used when the coordinator reports the server is not ready; it stops the
        /// cloud flow before any verification or unlock attempt.
        /// </summary>
        private static OperationResult AbortWhenServerInitRequiresUpdate()
        {
            return new OperationResult(
                success: false,
                resultTitle: LocalizedResources.Instance["Label.ProgressIndicatorPage.ServerInitializationFailed"],
                resultDisplayTimeout: 5000);
        }
    }
}
