/*
 * Enrolls or renews passwordless logon for a workstation account from the phone, over either a
 * cloud server SignalR connection or a HES messenger. GetModel wraps the work in a
 * GenericOperationModel whose delegate chooses StartUsingCloudServer or StartUsingHes from
 * IsNewServerConnectionFlow. Each start method opens its connection into an instance field, then
 * calls the renew or enroll path. Both paths read the same fields, load the domain's certificate
 * settings and run a procedure object. Once the error handler returns, the connection for that
 * server URL and account is stopped or removed, success navigates to the Workstations tab, and
 * errors are logged and tracked.
 */
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Procedures;
using CyneZa.Utils;
using Valvavan.SDK.Communication.HES.DTO;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.OperationsProcessors
{
    internal class PCPasswordlessAuthEnrollProcessor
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
        /// Shared state that StartUsingCloudServer or StartUsingHes sets before any renew, enroll
        /// or settings call. The HES branches read _serverMessenger and _ssoAccount, and the cloud
        /// branches read _signalRConnection. The cloud flow never assigns _ssoAccount, so a cloud
        /// branch must not use it.
        /// </summary>
        IHesMessenger _serverMessenger;
        ValvavanSSOAccountModel _ssoAccount;
        SignalRClientConnection _signalRConnection;

        public PCPasswordlessAuthEnrollProcessor(IVscWsCredentialsService vscAuthCredentialsService,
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
        /// Nothing runs while the model is built: the title is the desktop name, the label depends
        /// on IsRenew, and the lambda only starts the work when the model's runner invokes it.
        /// </summary>
        public GenericOperationModel GetModel(PCPasswordlessAuthEnrollParams enrollParams)
        {
            return new GenericOperationModel(enrollParams.DesktopName,
                                             enrollParams.IsRenew ? LocalizedResources.Instance["Label.PCPasswordlessEnroll.Updating.Content"] : LocalizedResources.Instance["Label.PCPasswordlessEnroll.Enabling.Content"],
                                             () =>
                                             {
                                                 // The flag chosen here is read again inside the
                                                 // start method and passed down, so the settings
                                                 // source and the procedure class always match the
                                                 // connection that was opened.
                                                 return enrollParams.IsNewServerConnectionFlow
                                                        ? StartUsingCloudServer(enrollParams)
                                                        : StartUsingHes(enrollParams);
                                             },
                                             OnSuccess);
        }

        /// <summary>
        /// The account id is copied before the work starts because the server-action error callback
        /// needs it even when the main delegate failed part way through.
        /// </summary>
        async Task<OperationResult> StartUsingCloudServer(PCPasswordlessAuthEnrollParams enrollParams)
        {
            // Store account ID for error handling
            string accountId = enrollParams.SSOAccount.Id;

            // The handler takes the work delegate, a general error callback (logging and tracking)
            // and a server-action callback that passes the exception to the account
            // synchronization service when the account id is non-empty.
            var result = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
            {
                // Ensure server is initialized before starting the operation
                var isInitialized = await _serverInitializationCoordinator.EnsureInitializedAsync(enrollParams.SSOAccount.Id);
                if (!isInitialized)
                {
                    // A failed initialization returns a failed result without opening a SignalR
                    // connection, but the StopSignalRConnection call after the handler still runs
                    // for this URL and account.
                    return new OperationResult(false, LocalizedResources.Instance["Label.ProgressIndicatorPage.ServerInitializationFailed"], 5000);
                }

                var isNewServerConnectionFlow = enrollParams.IsNewServerConnectionFlow;
                // The connection is kept in a field because
                // GetWorkstationPasswordlessLogonSettings and the cloud procedures read
                // _signalRConnection rather than taking it as a parameter.
                _signalRConnection = await _signalRConnectionService.GetOrCreateSignalRConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);

                if (enrollParams.IsRenew)
                {
                    await UpdatePcPasswordlessAuthData(enrollParams, isNewServerConnectionFlow);
                }
                else
                {
                    await EnrollPcPasswordlessAuth(enrollParams, isNewServerConnectionFlow);
                }

                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);
            },
            ex => OnError(ex),
            async (ex) =>
            {
                // Server action error handling
                if (!string.IsNullOrEmpty(accountId))
                {
                    await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
                }
            });

            // This runs after the handler returns, whether the result is success or failure, so
            // the connection is not left open past this operation.
            await _signalRConnectionService.StopSignalRConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);

            return result;
        }

        /// <summary>
        /// Reloads the stored SSO account by id. Both the SwVaultId passed to the HES procedures
        /// and the HES connection lookup depend on that stored record, not on the parameter object.
        /// </summary>
        async Task<OperationResult> StartUsingHes(PCPasswordlessAuthEnrollParams enrollParams)
        {
            var result = await ErrorsHandler.HandleHesServerOperationErrors(async () =>
            {
                var isNewServerConnectionFlow = enrollParams.IsNewServerConnectionFlow;

                _ssoAccount = await _valvavanSSOAccountService.GetByIdOrNull(enrollParams.SSOAccount.Id);
                if (_ssoAccount == null)
                {
                    // Thrown inside the handler delegate, so it becomes a failed OperationResult
                    // before any messenger is created.
                    throw new LocalizationException("Toast.Error.Authorization");
                }

                // The messenger is kept in a field for the HES renew and enroll procedures.
                _serverMessenger = await _hesConnectionsManager.GetServerMessenger(_ssoAccount);

                if (enrollParams.IsRenew)
                {
                    await UpdatePcPasswordlessAuthData(enrollParams, isNewServerConnectionFlow);
                }
                else
                {
                    await EnrollPcPasswordlessAuth(enrollParams, isNewServerConnectionFlow);
                }

                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);
            },
            ex => OnError(ex));

            // The HES connection for this URL and account is removed after the handler returns, on
            // both success and failure.
            await _hesConnectionsManager.RemoveConnection(enrollParams.ServerUrl, enrollParams.SSOAccount.Id);

            return result;
        }

        /// <summary>
        /// The settings must be fetched first: if they are missing or incomplete, the method throws
        /// before the status message changes or a procedure starts. The renew procedures ignore
        /// CspName, but an empty CspName still fails validation.
        /// </summary>
        async Task UpdatePcPasswordlessAuthData(PCPasswordlessAuthEnrollParams enrollParams, bool isNewServerConnectionFlow)
        {
            try
            {
                var passwordlessLogonSettings = await GetWorkstationPasswordlessLogonSettings(enrollParams.FullDomain, isNewServerConnectionFlow);
                var phoneId = _phoneInfoService.GetId();

                OperationStatusMessageHelper.UpdateStatusMessage(LocalizedResources.Instance["Label.ProgressIndicatorPage.CredentialsUpdate"]);

                if (isNewServerConnectionFlow)
                {
                    var renewPcPLAProc = new RenewPcPasswordlessAuthProcWithCloudServer(enrollParams, _vscAuthCredentialsService, _signalRConnection);
                    await renewPcPLAProc.Run(passwordlessLogonSettings.CertificateTemplateId,
                                             passwordlessLogonSettings.CertificateConfig,
                                             phoneId);
                }
                else
                {
                    // Unlike the cloud renew, the HES renew also needs the account's SwVaultId,
                    // which only StartUsingHes loads into _ssoAccount.
                    var renewPcPLAProc = new RenewPcPasswordlessAuthProcWithHes(enrollParams, _vscAuthCredentialsService, _serverMessenger);
                    await renewPcPLAProc.Run(passwordlessLogonSettings.CertificateTemplateId,
                                            passwordlessLogonSettings.CertificateConfig,
                                            _ssoAccount.SwVaultId,
                                            phoneId);
                }

                _diagnosticService.TrackEvent("SuccessfulPLARenew");
            }
            catch (Exception ex)
            {
                // The failure is tracked and then rethrown with its stack intact, so the outer
                // error handler still turns it into the operation result and runs its callbacks.
                _diagnosticService.TrackEvent("FailedPLARenew");

                throw;
            }
        }

        /// <summary>
        /// Reads the phone name and id before the settings request. Both procedure variants take
        /// the same five arguments, and the HES variant also receives SwVaultId in its constructor.
        /// </summary>
        async Task EnrollPcPasswordlessAuth(PCPasswordlessAuthEnrollParams enrollParams, bool isNewServerConnectionFlow)
        {
            try
            {
                var phoneName = _phoneInfoService.GetPhoneName();
                var phoneId = _phoneInfoService.GetId();

                var passwordlessLogonSettings = await GetWorkstationPasswordlessLogonSettings(enrollParams.FullDomain, isNewServerConnectionFlow);

                if (isNewServerConnectionFlow)
                {
                    var enrollPcPLAProcUsingCloudServer = new EnrollPcPasswordlessAuthUsingCloudServerProc(enrollParams, _vscAuthCredentialsService, _signalRConnection);
                    await enrollPcPLAProcUsingCloudServer.Run(passwordlessLogonSettings.CertificateTemplateId,
                                                              passwordlessLogonSettings.CertificateConfig,
                                                              passwordlessLogonSettings.CspName,
                                                              phoneName,
                                                              phoneId);
                }
                else
                {
                    var enrollPcPLAProcUsingHes = new EnrollPcPasswordlessAuthProcUsingHes(enrollParams, _ssoAccount.SwVaultId, _vscAuthCredentialsService, _serverMessenger);
                    await enrollPcPLAProcUsingHes.Run(passwordlessLogonSettings.CertificateTemplateId,
                                                      passwordlessLogonSettings.CertificateConfig,
                                                      passwordlessLogonSettings.CspName,
                                                      phoneName,
                                                      phoneId);
                }

                // After a successful enrollment, the number of workstation credentials now stored
                // is attached to the success event, for example "CountOfWorkstationAccounts" =
                // "3".
                var wsData = await _workstationAccountsService.GetAllCredentials();
                _diagnosticService.TrackEvent("SuccessfullyAddedPLAccount", new Dictionary<string, string>()
                {
                    { "CountOfWorkstationAccounts", wsData.Count.ToString() }
                });
            }
            catch (Exception ex)
            {
                // Any exception from the settings lookup or the procedure is recorded as a failed
                // add and rethrown unchanged.
                _diagnosticService.TrackEvent("FailedAddingPLAccount");
                throw;
            }
        }

        /// <summary>
        /// Loads the domain's certificate template id, certificate config and CSP name from the
        /// server for the flow in use. The cloud response is copied field by field into the HES DTO
        /// type so both branches return one shape.
        /// </summary>
        async Task<WorkstationPasswordlessLogonSettingsDTO> GetWorkstationPasswordlessLogonSettings(string fullDomainName, bool isNewServerConnectionFlow)
        {
            WorkstationPasswordlessLogonSettingsDTO passwordlessLogonSettings = null;

            // Get passwordless logon settings from server
            if (isNewServerConnectionFlow)
            {
                var workstationLogonSettings = await _signalRConnection.GetPasswordlessLogonSettings(fullDomainName);

                // A null cloud response leaves the result null, which the validation below turns
                // into the domain-settings-not-found exception.
                if (workstationLogonSettings != null)
                {
                    passwordlessLogonSettings = new WorkstationPasswordlessLogonSettingsDTO()
                    {
                        CertificateConfig = workstationLogonSettings.CertificateConfig,
                        CertificateTemplateId = workstationLogonSettings.CertificateTemplateId,
                        CspName = workstationLogonSettings.CspName
                    };
                }
            }
            else
            {
                // Looks up the HES connection by the stored SSO account, so _ssoAccount must
                // already be set by StartUsingHes.
                HesMobileConnection hesConnection = await _hesConnectionsManager.GetHesConnection(_ssoAccount);
                passwordlessLogonSettings = await hesConnection.GetPasswordlessLogonSettings(fullDomainName);
            }

            // All three values must be non-empty, and a null DTO also fails. For example, a
            // template id and config with an empty CspName still throw, even in the renew path.
            if (passwordlessLogonSettings == null ||
                string.IsNullOrEmpty(passwordlessLogonSettings.CertificateTemplateId) ||
                string.IsNullOrEmpty(passwordlessLogonSettings.CspName) ||
                string.IsNullOrEmpty(passwordlessLogonSettings.CertificateConfig))
            {
                throw new LocalizationException("Exception.PCPasswordlessEnroll.DomainSettingsNotFound");
            }

            return passwordlessLogonSettings;
        }

        /// <summary>
        /// Invoked by the operation model as its success callback; it only switches to the
        /// Workstations tab.
        /// </summary>
        async Task OnSuccess()
        {
            await _navigationService.NavigateToTab(TabPages.Workstations);
        }

        /// <summary>
        /// Shared by both flows as the general error callback: logs the exception and sends it to
        /// diagnostics, without changing the result the handler returns.
        /// </summary>
        void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to enroll workstation passwordless account");
            _diagnosticService.TrackError(ex);
        }
    }
}
