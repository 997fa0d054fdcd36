/*
 * Builds the model for each operation its Create methods name by constructing a new processor on
 * every call and returning the GenericOperationModel that processor produces. The factory keeps no
 * per-operation state. It holds the services injected once through its constructor and passes each
 * processor only the subset that processor takes. Several methods first pack their loose arguments
 * into a params object before calling the processor. The v3-to-v4 migration processor is also
 * handed the factory itself, so it can reach the same Create methods and service instances.
 */
using Fido2NetLib;
using CyneZa.Auth;
using CyneZa.Communication;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.OperationsProcessors;
using CyneZa.Modules.SSO;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Sessions;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Utils;
using Valvavan.BLE.Mobile;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules
{
    /// <summary>
    /// Every field is a readonly reference set once in the constructor. Concurrent callers
    /// therefore share the services but never share a processor: each Create call constructs its
    /// own processor and returns what that processor builds.
    /// </summary>
    class GenericOperationsFactory : IGenericOperationsFactory
    {
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly IWebApiClient _webApiClient;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly RSAKeysHelper _RSAKeysHelper;
        private readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        /// <summary>
        /// Handed only to DeleteVscCredentialsProcessor and to both constructor forms of
        /// PCUnlockProcessor.
        /// </summary>
        private readonly BluetoothService _bluetoothService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly INotificationService _notificationService;
        private readonly IFido2SignInRequestCoordinator _signInRequestCoordinator;
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IUserProfileService _userProfileService;
        private readonly ILogger<GenericOperationsFactory> _log;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly IEncryptionService _encryptionService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
        /// <summary>
        /// _workstationBleOperationsService and _popUpsManager reach only PCUnlockProcessor, and
        /// both of its constructor forms receive them.
        /// </summary>
        private readonly IWorkstationBleOperationsService _workstationBleOperationsService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IBrowserForegroundService _browserForegroundService;
        /// <summary>
        /// These three go only to SSO processors. The token registry goes to
        /// SSORegistrationProcessor alone. The data sessions also go to the legacy registration and
        /// SSO authorization processors. The credential gate goes to registration and
        /// authorization.
        /// </summary>
        private readonly AuthTokenRegistry _authTokenRegistry;
        private readonly DataSessions _dataSessions;
        private readonly CredentialGate _credentialGate;

        /// <summary>
        /// Stores every injected service as passed. The same instances are then shared by every
        /// processor this factory creates, so a service swapped here changes it for all operations.
        /// The assignment order differs from the parameter order, which is harmless because each
        /// assignment is by name.
        /// </summary>
        public GenericOperationsFactory(IVscWsCredentialsService vscAuthCredentialsService,
                                        IPasswordBasedWsCredentialsService passwordBasedAccountsService,
                                        IWorkstationAccountsService workstationAccountsService,
                                        IPhoneInfoService phoneInfoService,
                                        IHesConnectionsManager hesConnectionsManager,
                                        ISignalRConnectionService signalRConnectionService,
                                        IWebApiClient webApiClient,
                                        INavigationService navigationService,
                                        IDiagnosticService diagnosticService,
                                        RSAKeysHelper rSAKeysHelper,
                                        Fido2AuthenticationHelper fido2AuthenticationHelper,
                                        BluetoothService bluetoothService,
                                        IAuthenticatorFido2CredentialsService fido2CredentialsService,
                                        IValvavanSSOAccountService valvavanSSOAccountService,
                                        INotificationService notificationService,
                                        IFido2SignInRequestCoordinator signInRequestCoordinator,
                                        IServerTasksExecutor serverTasksExecutor,
                                        IUserProfileService userProfileService,
                                        IEncryptionService encryptionService,
                                        ISSOAccountSynchronizationService ssoAccountSynchronizationService,
                                        IServerInitializationCoordinator serverInitializationCoordinator,
                                        IWorkstationBleOperationsService workstationBleOperationsService,
                                        IPopUpsManager popUpsManager,
                                        IBrowserForegroundService browserForegroundService,
                                        AuthTokenRegistry authTokenRegistry,
                                        DataSessions dataSessions,
                                        CredentialGate credentialGate,
                                        ILogger<GenericOperationsFactory> log)
        {
            _browserForegroundService = browserForegroundService;
            _authTokenRegistry = authTokenRegistry;
            _dataSessions = dataSessions;
            _credentialGate = credentialGate;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _passwordBasedAccountsService = passwordBasedAccountsService;
            _workstationAccountsService = workstationAccountsService;
            _phoneInfoService = phoneInfoService;
            _hesConnectionsManager = hesConnectionsManager;
            _signalRConnectionService = signalRConnectionService;
            _webApiClient = webApiClient;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _RSAKeysHelper = rSAKeysHelper;
            _fido2AuthenticationHelper = fido2AuthenticationHelper;
            _fido2CredentialsService = fido2CredentialsService;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _notificationService = notificationService;
            _signInRequestCoordinator = signInRequestCoordinator;
            _serverTasksExecutor = serverTasksExecutor;
            _userProfileService = userProfileService;
            _encryptionService = encryptionService;
            _bluetoothService = bluetoothService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _workstationBleOperationsService = workstationBleOperationsService;
            _popUpsManager = popUpsManager;
            _log = log;
        }

        /// <summary>
        /// Returns the registration model that SSORegistrationProcessor builds from the request url
        /// and id. hideBackButton defaults to false, so callers that omit it pass false through to
        /// the processor.
        /// </summary>
        public GenericOperationModel CreateSSORegistrationModel(
            string url,
            string requestId,
            bool isVeryFirstRegistrationOperation,
            bool hideBackButton = false)
        {
            // A fresh processor for each call. It is the only processor given
            // _fido2AuthenticationHelper and _authTokenRegistry.
            var processor = new SSORegistrationProcessor(_fido2AuthenticationHelper,
                                                   _fido2CredentialsService,
                                                   _signalRConnectionService,
                                                   _serverTasksExecutor,
                                                   _userProfileService,
                                                   _navigationService,
                                                   _phoneInfoService,
                                                   _webApiClient,
                                                   _RSAKeysHelper,
                                                   _encryptionService,
                                                   _diagnosticService,
                                                   _authTokenRegistry,
                                                   _dataSessions,
                                                   _credentialGate,
                                                   _log);

            GenericOperationModel ssoRegistrationModel = processor.GetModel(url,
                                                                            requestId,
                                                                            isVeryFirstRegistrationOperation,
                                                                            hideBackButton);

            return ssoRegistrationModel;
        }

        /// <summary>
        /// Unlike CreateSSORegistrationModel, this path receives the server URL, user id, session
        /// id, software vault id, OTP secret and user name as separate strings. It uses
        /// LegacySSORegistrationProcessor, which is given none of the FIDO2 services.
        /// </summary>
        public GenericOperationModel CreateLegacySSORegistrationModel(string serverUrl,
                                                                      string userId,
                                                                      string sessionId,
                                                                      string swVaultId,
                                                                      string otpSecret,
                                                                      string userName,
                                                                      bool isVeryFirstRegistrationOperation,
                                                                      bool hideBackButton = false)
        {
            var processor = new LegacySSORegistrationProcessor(_navigationService,
                                                               _phoneInfoService,
                                                               _hesConnectionsManager,
                                                               _webApiClient,
                                                               _valvavanSSOAccountService,
                                                               _diagnosticService,
                                                               _RSAKeysHelper,
                                                               _encryptionService,
                                                               _dataSessions,
                                                               _log);

            // All six arguments are strings, so the compiler cannot catch a swap. They must reach
            // the constructor in exactly this order (serverUrl, userId, sessionId, swVaultId,
            // otpSecret, userName), matching this method's own parameters.
            var parameters = new LegacySSORegistrationParams(serverUrl, userId, sessionId, swVaultId, otpSecret, userName);

            GenericOperationModel ssoRegistrationModel = processor.GetModel(parameters,
                                                                            isVeryFirstRegistrationOperation,
                                                                            hideBackButton);

            return ssoRegistrationModel;
        }

        /// <summary>
        /// The SSO account and the workstation and request values are combined into one
        /// PCPasswordlessAuthEnrollParams, together with a flag derived below that says whether the
        /// request arrived over SignalR.
        /// </summary>
        public GenericOperationModel CreatePCPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId, string desktopName, string token,
                                                                       string username, string domain, string fullDomain,
                                                                       bool isRenew, string serverUrl, string workstationServerConnectionId)
        {
            // A connection id marks a SignalR-relayed request. For example, "abc" gives true,
            // while null or "" gives false, so a request without an id is treated as not coming
            // from SignalR.
            bool isFromSignalR = !string.IsNullOrEmpty(workstationServerConnectionId);

            var processor = new PCPasswordlessAuthEnrollProcessor(_vscAuthCredentialsService,
                                                                  _phoneInfoService,
                                                                  _workstationAccountsService,
                                                                  _valvavanSSOAccountService,
                                                                  _hesConnectionsManager,
                                                                  _signalRConnectionService,
                                                                  _navigationService,
                                                                  _diagnosticService,
                                                                  _ssoAccountSynchronizationService,
                                                                  _serverInitializationCoordinator,
                                                                  _log);

            // Positional arguments, many of them strings. fullDomain sits between domain and
            // isRenew, and the derived flag and the account come last, so the order must match the
            // params constructor.
            var parameters = new PCPasswordlessAuthEnrollParams(workstationId, desktopName, token, username, domain,
                                             fullDomain, isRenew, serverUrl, workstationServerConnectionId,
                                             isFromSignalR, sSOAccount);

            return processor.GetModel(parameters);
        }

        /// <summary>
        /// Same flow as CreatePCPasswordlessAuthEnrollModel, with the identical service list. It
        /// takes no fullDomain, and it uses EntraIdPCPasswordlessAuthEnrollProcessor with its own
        /// params type.
        /// </summary>
        public GenericOperationModel CreatePCEntraIdPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId, string desktopName, string token,
                                                                         string username, string domain,
                                                                         bool isRenew, string serverUrl, string workstationServerConnectionId)
        {
            // Derived exactly as in the non-Entra method: true only for a non-null, non-empty
            // connection id.
            bool isFromSignalR = !string.IsNullOrEmpty(workstationServerConnectionId);

            var processor = new EntraIdPCPasswordlessAuthEnrollProcessor(_vscAuthCredentialsService,
                                                                         _phoneInfoService,
                                                                         _workstationAccountsService,
                                                                         _valvavanSSOAccountService,
                                                                         _hesConnectionsManager,
                                                                         _signalRConnectionService,
                                                                         _navigationService,
                                                                         _diagnosticService,
                                                                         _ssoAccountSynchronizationService,
                                                                         _serverInitializationCoordinator,
                                                                         _log);

            // Same order as the non-Entra params minus fullDomain, so isRenew follows domain
            // directly.
            var parameters = new PCEntraIdPasswordlessAuthEnrollParams(workstationId, desktopName, token, username, domain,
                                                                       isRenew, serverUrl, workstationServerConnectionId,
                                                                       isFromSignalR, sSOAccount);

            return processor.GetModel(parameters);
        }

        /// <summary>
        /// The processor receives the credential model and workstation id directly, with no params
        /// object. It is the only deletion path given the Bluetooth service.
        /// </summary>
        public GenericOperationModel CreateDeletingVscCredentialsModel(VscWsCredentialsModel credentialsModel, string workstationId)
        {
            var processor = new DeleteVscCredentialsProcessor(_navigationService,
                                                              _vscAuthCredentialsService,
                                                              _hesConnectionsManager,
                                                              _valvavanSSOAccountService,
                                                              _bluetoothService,
                                                              _phoneInfoService,
                                                              _diagnosticService,
                                                              _log);

            return processor.GetModel(credentialsModel, workstationId);
        }

        /// <summary>
        /// Deleting an SSO account hands the processor the RSA key helper and every credential
        /// store this factory holds: VSC, FIDO2, workstation accounts and password-based accounts.
        /// It shares the password-based service only with PCUnlockProcessor.
        /// </summary>
        public GenericOperationModel CreateDeletingSSOAccountModel(SSOAccountModel sSOAccountModel)
        {
            var processor = new DeleteSSOAccountProcessor(_RSAKeysHelper,
                                                          _navigationService,
                                                          _vscAuthCredentialsService,
                                                          _hesConnectionsManager,
                                                          _valvavanSSOAccountService,
                                                          _phoneInfoService,
                                                          _diagnosticService,
                                                          _fido2CredentialsService,
                                                          _workstationAccountsService,
                                                          _passwordBasedAccountsService,
                                                          _log);

            return processor.GetModel(sSOAccountModel);
        }


        /// <summary>
        /// IsOnlyBleUnlock alone picks which PCUnlockProcessor constructor is used. Both branches
        /// then call the same GetModel with the unchanged params.
        /// </summary>
        public GenericOperationModel CreatePCUnlockModel(PCUnlockParams pcUnlockParams)
        {
            if(pcUnlockParams.IsOnlyBleUnlock)
            {
                // BLE-only unlock: the processor is built without the HES connection manager, the
                // SignalR connection, the SSO account service and the FIDO2 credentials service.
                var processor = new PCUnlockProcessor(_vscAuthCredentialsService,
                                                      _passwordBasedAccountsService,
                                                      _navigationService,
                                                      _phoneInfoService,
                                                      _diagnosticService,
                                                      _bluetoothService,
                                                      _serverTasksExecutor,
                                                      _workstationAccountsService,
                                                      _ssoAccountSynchronizationService,
                                                      _serverInitializationCoordinator,
                                                      _workstationBleOperationsService,
                                                      _popUpsManager,
                                                      _log);

                return processor.GetModel(pcUnlockParams);
                
            }
            else
            {
                // Full unlock: the same services as the BLE-only branch, plus
                // _hesConnectionsManager, _signalRConnectionService, _valvavanSSOAccountService
                // and _fido2CredentialsService. Their positions are fixed by this overload's
                // parameter list.
                var processor = new PCUnlockProcessor(_vscAuthCredentialsService,
                                                      _passwordBasedAccountsService,
                                                      _navigationService,
                                                      _hesConnectionsManager,
                                                      _signalRConnectionService,
                                                      _valvavanSSOAccountService,
                                                      _phoneInfoService,
                                                      _diagnosticService,
                                                      _bluetoothService,
                                                      _serverTasksExecutor,
                                                      _workstationAccountsService,
                                                      _ssoAccountSynchronizationService,
                                                      _fido2CredentialsService,
                                                      _serverInitializationCoordinator,
                                                      _workstationBleOperationsService,
                                                      _popUpsManager,
                                                      _log);

                return processor.GetModel(pcUnlockParams);
            }
        }

        /// <summary>
        /// Keyed by a session id and the account. The processor receives six dependencies and no
        /// params object.
        /// </summary>
        public GenericOperationModel CreateLegacySSOAuthModel(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
        {
            var processor = new LegacySSOAuthorizationProcessor(_hesConnectionsManager,
                                                                _valvavanSSOAccountService,
                                                                _fido2CredentialsService,
                                                                _navigationService,
                                                                _diagnosticService,
                                                                _log);

            var model = processor.GetModel(sessionId, valvavanSSOAccount);

            return model;
        }

        /// <summary>
        /// The assertion options, the authenticator credential, the request url and id, and
        /// returnToBrowser (false when omitted) are bundled into SSOAuthorizationParams. This is
        /// the only processor given _signInRequestCoordinator.
        /// </summary>
        public GenericOperationModel CreateSSOAuthorizationModel(AssertionOptions assertionOptions, AuthenticatorFido2Credential authenticatorFido2Credential, string url, string requestId, bool returnToBrowser = false)
        {
            var processor = new SSOAuthorizationProcessor(_fido2CredentialsService,
                                                          _signInRequestCoordinator,
                                                          _webApiClient,
                                                          _navigationService,
                                                          _diagnosticService,
                                                          _ssoAccountSynchronizationService,
                                                          _serverInitializationCoordinator,
                                                          _browserForegroundService,
                                                          _dataSessions,
                                                          _credentialGate,
                                                          _log);

            var parameters = new SSOAuthorizationParams(assertionOptions, authenticatorFido2Credential, url, requestId, returnToBrowser);

            return processor.GetModel(parameters);
        }

        /// <summary>
        /// Migration started from an SSO request. It takes the assertion options, the request url,
        /// the id of the request that started it, and the v3 account.
        /// </summary>
        public GenericOperationModel CreateSSOV3ToV4MigrationModel(AssertionOptions assertionOptions,
                                                                   string url,
                                                                   string originalRequestId,
                                                                   ValvavanSSOAccountModel v3Account,
                                                                   bool returnToBrowser = false)
        {
            // Passing this factory as a dependency gives the processor the same Create methods and
            // service instances, so any model it builds through them is wired exactly like one
            // built directly.
            var processor = new SSOV3ToV4MigrationProcessor(_webApiClient,
                                                            _RSAKeysHelper,
                                                            this,
                                                            _fido2CredentialsService,
                                                            _valvavanSSOAccountService,
                                                            _notificationService,
                                                            _workstationAccountsService,
                                                            _navigationService,
                                                            _diagnosticService,
                                                            _browserForegroundService,
                                                            _log);

            return processor.GetModel(assertionOptions, url, originalRequestId, v3Account, returnToBrowser);
        }

        /// <summary>
        /// Second entry into the same migration processor, started from a PC unlock instead.
        /// Construction is identical; only the final call differs.
        /// </summary>
        public GenericOperationModel CreateSSOV3ToV4MigrationForPcUnlockModel(PCUnlockParams pcUnlockParams)
        {
            var processor = new SSOV3ToV4MigrationProcessor(_webApiClient,
                                                            _RSAKeysHelper,
                                                            this,
                                                            _fido2CredentialsService,
                                                            _valvavanSSOAccountService,
                                                            _notificationService,
                                                            _workstationAccountsService,
                                                            _navigationService,
                                                            _diagnosticService,
                                                            _browserForegroundService,
                                                            _log);

            // GetPcUnlockModel rather than GetModel. The unlock params are passed whole, with no
            // url, request id or returnToBrowser flag.
            return processor.GetPcUnlockModel(pcUnlockParams);
        }
    }
}
