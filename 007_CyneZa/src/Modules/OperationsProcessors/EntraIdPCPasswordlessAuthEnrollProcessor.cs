/*
 * Builds a progress operation that enrolls a PC for Entra ID passwordless sign-in, or renews its
 * credentials, by reaching the server either through a cloud server over SignalR or through an HES
 * connection. GetModel picks the path from IsNewServerConnectionFlow. The chosen Start method
 * opens the connection and stores it in instance fields, then calls the shared renew or enroll
 * method, which reads those fields and runs the matching procedure object. The same flag picks
 * both the Start path and the branch inside the renew and enroll methods, so each branch reads the
 * fields its own Start method just set. Each Start method closes its connection once the error
 * handler returns, and a successful operation ends by opening the Workstations tab.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Modules.SSO.Models;
using CyneZa.Exceptions;
using CyneZa.Interfaces;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules;
using CyneZa.Modules.SSO.Services;
using CyneZa.Procedures;
using CyneZa.Resources;
using CyneZa.Services;
using CyneZa.Utils;

using CyneZa.Modules.AppStartup;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.OperationsProcessors
{
    /// <summary>
    /// The connection fields below are set by the Start methods and read by the renew and enroll
    /// methods, so each operation's Start call must come before them.
    /// </summary>
    class EntraIdPCPasswordlessAuthEnrollProcessor
    {
        private readonly INavigationService _navigationService;
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
        private readonly ILogger _log;

        /// <summary>
        /// Set by StartUsingHes and read only by the HES branches of the renew and enroll methods;
        /// the cloud path does not set it.
        /// </summary>
        private IHesMessenger _serverMessenger;
        /// <summary>
        /// Loaded by StartUsingHes; the HES branches use it to get the HES connection and to pass
        /// its SwVaultId to the procedures.
        /// </summary>
        private ValvavanSSOAccountModel _ssoAccount;
        /// <summary>
        /// Set by StartUsingCloudServer for the cloud-server procedures, which take it from this
        /// field instead of as a method argument.
        /// </summary>
        private SignalRClientConnection _signalRConnection;

        public EntraIdPCPasswordlessAuthEnrollProcessor(
            IVscWsCredentialsService vscAuthCredentialsService,
            IPhoneInfoService phoneInfoService,
            IWorkstationAccountsService workstationAccountsService,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IHesConnectionsManager hesConnectionsManager,
            ISignalRConnectionService signalRConnectionService,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IServerInitializationCoordinator serverInitializationCoordinator,
            ILogger log)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _phoneInfoService = phoneInfoService;
            _workstationAccountsService = workstationAccountsService;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _hesConnectionsManager = hesConnectionsManager;
            _signalRConnectionService = signalRConnectionService;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _log = log;
        }

        /// <summary>
        /// The title depends on IsRenew (updating versus enabling) and the work lambda depends on
        /// IsNewServerConnectionFlow; GetModel itself connects to nothing, because the Start call
        /// is deferred inside the lambda handed to GenericOperationModel.
        /// </summary>
        public GenericOperationModel GetModel(PCEntraIdPasswordlessAuthEnrollParams enrollParams)
        {
            var operation = new GenericOperationModel(
                enrollParams.DesktopName,
                enrollParams.IsRenew ? LocalizedResources.Instance["Label.PCPasswordlessEnroll.Updating.Content"] : LocalizedResources.Instance["Label.PCPasswordlessEnroll.Enabling.Content"],
                () => enrollParams.IsNewServerConnectionFlow ? StartUsingCloudServer(enrollParams) : StartUsingHes(enrollParams),
                onSuccessTask: OnSuccess);

            return operation;
        }

        #region Start Using Cloud Server
        private async Task<OperationResult> StartUsingCloudServer(PCEntraIdPasswordlessAuthEnrollParams enrollParams)
        {
            // Captured before the handler so the exception callback below can pass failures to
            // account synchronization; the callback skips that step when the Id is null or empty.
            var accountId = enrollParams.SSOAccount.Id;
            var result = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
            {
                // Server initialization for this account must succeed first; otherwise a failure
                // result is returned before any connection is opened or credentials are touched.
                var ready = await _serverInitializationCoordinator.EnsureInitializedAsync(enrollParams.SSOAccount.Id);
                if (!ready)
                {
                    return new OperationResult(
                        false,
                        LocalizedResources.Instance["Label.ProgressIndicatorPage.ServerInitializationFailed"],
                        5000);
                }

                bool isNewServerConnectionFlow = enrollParams.IsNewServerConnectionFlow;

                // Stored in the field, not passed along, because the cloud-server procedures in
                // the renew and enroll methods read _signalRConnection.
                var signalRConnection = await _signalRConnectionService.GetOrCreateSignalRConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);
                _signalRConnection = signalRConnection;

                // Both methods record a diagnostic event on failure and then rethrow, so errors
                // still reach ErrorsHandler and OnError.
                if (enrollParams.IsRenew)
                {
                    await UpdatePcEntraIdPasswordlessAuthData(enrollParams, isNewServerConnectionFlow);
                }
                else
                {
                    await EnrollPcEntraIdPasswordlessAuth(enrollParams, isNewServerConnectionFlow);
                }
                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);

            }, OnError, async (ex) =>
            {
                if (!string.IsNullOrEmpty(accountId))
                {
                    await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
                }
            });

            // Runs after the handler has returned a result, whether success or failure, so the
            // SignalR connection opened above is stopped in either case.
            await _signalRConnectionService.StopSignalRConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);

            return result;
        }
        #endregion

        #region Start Using HES
        private async Task<OperationResult> StartUsingHes(PCEntraIdPasswordlessAuthEnrollParams enrollParams)
        {
            var result = await ErrorsHandler.HandleHesServerOperationErrors(async () =>
            {
                bool isNewServerConnectionFlow = enrollParams.IsNewServerConnectionFlow;

                // Reloads the account by Id instead of using enrollParams.SSOAccount directly; if
                // no account is found, the operation throws with the authorization error key.
                _ssoAccount = await _valvavanSSOAccountService.GetByIdOrNull(enrollParams.SSOAccount.Id);
                if (_ssoAccount == null) throw new LocalizationException("Toast.Error.Authorization");

                // Kept in _serverMessenger because the HES procedures inside the renew and enroll
                // methods use it.
                var serverMessenger = await _hesConnectionsManager.GetServerMessenger(_ssoAccount);
                _serverMessenger = serverMessenger;

                if (enrollParams.IsRenew)
                {
                    await UpdatePcEntraIdPasswordlessAuthData(enrollParams, isNewServerConnectionFlow);
                }
                else
                {
                    await EnrollPcEntraIdPasswordlessAuth(enrollParams, isNewServerConnectionFlow);
                }

                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);

            }, OnError);

            // Removes the HES connection for this server URL and account once the handler has
            // produced its result.
            await _hesConnectionsManager.RemoveConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);

            return result;

        }
        #endregion

        #region Logic EntraId
        /// <summary>
        /// Posts a credentials-update status message and runs the cloud or HES renewal procedure.
        /// It then records SuccessfulPLARenew; on any exception it records FailedPLARenew and
        /// rethrows to the caller's handler.
        /// </summary>
        private async Task UpdatePcEntraIdPasswordlessAuthData(PCEntraIdPasswordlessAuthEnrollParams enrollParams, bool isNewServerConnectionFlow)
        {
            try
            {
                string phoneId = _phoneInfoService.GetId();

                OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.ProgressIndicatorPage.CredentialsUpdate"]);

                if (isNewServerConnectionFlow)
                {
                    var proc = new RenewPcEntraIdPasswordlessAuthProcWithCloudServerProc(enrollParams, _vscAuthCredentialsService, _signalRConnection, _diagnosticService);
                    await proc.Run(phoneId);
                }
                else
                {
                    // This HES branch depends on _ssoAccount and _serverMessenger having been set
                    // by StartUsingHes.
                    var connection = await _hesConnectionsManager.GetHesConnection(_ssoAccount);
                    var proc = new RenewPcEntraIdPasswordlessAuthProcWithHes(enrollParams, _vscAuthCredentialsService, connection, _serverMessenger, _diagnosticService);
                    await proc.Run(_ssoAccount.SwVaultId, phoneId);
                }

                _diagnosticService.TrackEvent("SuccessfulPLARenew", null);
            }
            catch
            {
                _diagnosticService.TrackEvent("FailedPLARenew", null);
                throw;
            }
        }

        /// <summary>
        /// Unlike renewal, enrollment also sends the phone name to the procedure and reports the
        /// number of workstation credentials afterward.
        /// </summary>
        private async Task EnrollPcEntraIdPasswordlessAuth(PCEntraIdPasswordlessAuthEnrollParams enrollParams, bool isNewServerConnectionFlow)
        {
            try
            {
                string phoneName = _phoneInfoService.GetPhoneName();
                string phoneId = _phoneInfoService.GetId();

                if (isNewServerConnectionFlow)
                {
                    var proc = new EnrollPcEntraIdPasswordlessAuthProcUsingCloudServerProc(enrollParams, _vscAuthCredentialsService, _signalRConnection, _diagnosticService);
                    await proc.Run(phoneName, phoneId);
                }
                else
                {
                    var connection = await _hesConnectionsManager.GetHesConnection(_ssoAccount);
                    var proc = new EnrollPcEntraIdPasswordlessAuthProcUsingHes(enrollParams, _ssoAccount.SwVaultId, connection, _vscAuthCredentialsService, _serverMessenger, _diagnosticService);
                    await proc.Run(phoneName, phoneId);
                }

                // Read after the procedure completes, and its count is attached to the success
                // event as a string. An exception from this call is also caught below and logged
                // as FailedAddingPLAccount.
                var accounts = await _workstationAccountsService.GetAllCredentials();

                _diagnosticService.TrackEvent("SuccessfullyAddedPLAccount", new Dictionary<string, string>()
                {
                    { "CountOfWorkstationAccounts", accounts.Count.ToString() }
                });
            }
            catch
            {
                _diagnosticService.TrackEvent("FailedAddingPLAccount", null);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Given to GenericOperationModel as onSuccessTask in GetModel.
        /// </summary>
        private async Task OnSuccess()
        {
            await _navigationService.NavigateToTab(TabPages.Workstations);
        }

        /// <summary>
        /// Error callback shared by both handlers; it writes to the local log and sends the
        /// exception to diagnostics.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to enroll workstation passwordless account");
            _diagnosticService.TrackError(ex, null);
        }
    }
}
