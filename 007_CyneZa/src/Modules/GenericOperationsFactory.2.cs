/*
 * Builds the model for each generic operation: SSO registration and authorization, passwordless
 * enrollment for PCs, deletion of credentials and accounts, PC unlock, and migration of SSO
 * accounts from V3 to V4. Every Create method constructs a new processor, passes it the subset of
 * the injected services that processor's constructor takes, and returns what the processor's
 * GetModel or GetPcUnlockModel produces. Caller arguments are passed straight through or first
 * packed into a parameter object. The factory keeps no processor between calls and holds no state
 * beyond the services set in its constructor, so the Create methods can be called in any order.
 */
using Valvavan.BLE.Mobile;
using CyneZa.Communication;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.OperationsProcessors;
using CyneZa.Modules.SSO;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules
{
    /// <summary>
    /// Holds the full set of services the operation processors need, so callers only supply the
    /// data for the operation itself.
    /// </summary>
    internal class GenericOperationsFactory : IGenericOperationsFactory
    {
        /// <summary>
        /// The factory calls no member of these injected services; each one is stored only to be
        /// handed on to the processors built below.
        /// </summary>
        private readonly IVscWsCredentialsService _vscAuthCredentialsService;
        private readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
        private readonly IWorkstationAccountsService _workstationAccountsService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly IWebApiClient _webApiClient;
        private readonly INavigationService _navigationService;
        private readonly IDiagnosticService _diagnosticService;
        /// <summary>
        /// Unlike the other dependencies, these helpers and the Bluetooth service are injected as
        /// concrete classes, so they cannot be swapped through an interface.
        /// </summary>
        private readonly RSAKeysHelper _RSAKeysHelper;
        private readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        private readonly BluetoothService _bluetoothService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly INotificationService _notificationService;
        private readonly IFido2SignInRequestCoordinator _signInRequestCoordinator;
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IUserProfileService _userProfileService;
        private readonly ILogger<GenericOperationsFactory> _log;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
        private readonly IWorkstationBleOperationsService _workstationBleOperationsService;
        private readonly IPopUpsManager _popUpsManager;
        private readonly IBrowserForegroundService _browserForegroundService;
        /// <summary>
        /// Stores each argument in its field; no argument is checked here, so a missing service
        /// only shows up once a processor that uses it runs.
        /// </summary>
        public GenericOperationsFactory(IVscWsCredentialsService vscAuthCredentialsService,
            IPasswordBasedWsCredentialsService passwordBasedAccountsService,
            IWorkstationAccountsService workstationAccountsService,
            IPhoneInfoService phoneInfoService, IHesConnectionsManager hesConnectionsManager,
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
            EncryptionInitializationHelper encryptionInitializationHelper,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IServerInitializationCoordinator serverInitializationCoordinator,
            IWorkstationBleOperationsService workstationBleOperationsService,
            IPopUpsManager popUpsManager,
            IBrowserForegroundService browserForegroundService,
            ILogger<GenericOperationsFactory> log)
        {
            _browserForegroundService = browserForegroundService;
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
            _encryptionInitializationHelper = encryptionInitializationHelper;
            _bluetoothService = bluetoothService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _workstationBleOperationsService = workstationBleOperationsService;
            _popUpsManager = popUpsManager;
            _log = log;
        }

        /// <summary>
        /// Builds the registration model for the current SSO flow. Its processor gets the FIDO2
        /// helper and credential store, the SignalR connection and the RSA and encryption setup
        /// helpers. The url and requestId are passed on unchanged, and hideBackButton is false
        /// unless the caller sets it.
        /// </summary>
        public GenericOperationModel CreateSSORegistrationModel(string url, string requestId, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            var processor = new SSORegistrationProcessor(
                _fido2AuthenticationHelper,
                _fido2CredentialsService,
                _signalRConnectionService,
                _serverTasksExecutor,
                _userProfileService,
                _navigationService,
                _phoneInfoService,
                _webApiClient,
                _RSAKeysHelper,
                _encryptionInitializationHelper,
                _diagnosticService,
                _log);

            return processor.GetModel(url, requestId, isVeryFirstRegistrationOperation, hideBackButton);
        }

        /// <summary>
        /// Builds the legacy registration model. Its processor gets the HES connections manager and
        /// the SSO account service rather than the FIDO2 and SignalR services that
        /// CreateSSORegistrationModel uses.
        /// </summary>
        public GenericOperationModel CreateLegacySSORegistrationModel(string serverUrl, string userId, string sessionId, string swVaultId, string otpSecret, string userName, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            var processor = new LegacySSORegistrationProcessor(
                _navigationService,
                _phoneInfoService,
                _hesConnectionsManager,
                _webApiClient,
                _valvavanSSOAccountService,
                _diagnosticService,
                _RSAKeysHelper,
                _encryptionInitializationHelper,
                _log);

            // The six values are positional, in the order serverUrl, userId, sessionId, swVaultId,
            // otpSecret, userName, so changing this call must keep that order. The two flags are
            // passed to GetModel separately.
            var ssoRegParams = new LegacySSORegistrationParams(serverUrl, userId, sessionId, swVaultId, otpSecret, userName);
            return processor.GetModel(ssoRegParams, isVeryFirstRegistrationOperation, hideBackButton);
        }

        /// <summary>
        /// Builds the passwordless enrollment model for a PC account. Both the new-enrollment and
        /// the renewal case go through here, told apart by isRenew.
        /// </summary>
        public GenericOperationModel CreatePCPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId, string desktopName, string token, string username, string domain, string fullDomain, bool isRenew, string serverUrl, string workstationServerConnectionId)
        {
            // Marks the request as arriving over SignalR only when a workstation connection id is
            // present; for example, null or "" gives false and any non-empty id gives true.
            var isSignalRRequest = !string.IsNullOrEmpty(workstationServerConnectionId);

            var processor = new PCPasswordlessAuthEnrollProcessor(
                _vscAuthCredentialsService,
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

            // Arguments are positional and must keep this order; the derived isSignalRRequest flag
            // travels next to the connection id it came from.
            var parameters = new PCPasswordlessAuthEnrollParams(workstationId, desktopName, token, username, domain,
                fullDomain, isRenew, serverUrl, workstationServerConnectionId, isSignalRRequest, sSOAccount);

            return processor.GetModel(parameters);
        }

        /// <summary>
        /// The Entra ID variant takes the same services as the enrollment above but uses its own
        /// processor and parameter type, and it has no fullDomain argument.
        /// </summary>
        public GenericOperationModel CreatePCEntraIdPasswordlessAuthEnrollModel(SSOAccountModel sSOAccount, string workstationId, string desktopName, string token, string username, string domain, bool isRenew, string serverUrl, string workstationServerConnectionId)
        {
            // Same rule as the enrollment above: a non-empty workstationServerConnectionId means a
            // SignalR request.
            var isSignalRRequest = !string.IsNullOrEmpty(workstationServerConnectionId);
            var processor = new EntraIdPCPasswordlessAuthEnrollProcessor(
                _vscAuthCredentialsService,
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

            var parameters = new PCEntraIdPasswordlessAuthEnrollParams(workstationId, desktopName, token, username, domain,
                isRenew, serverUrl, workstationServerConnectionId, isSignalRRequest, sSOAccount);

            return processor.GetModel(parameters);
        }

        /// <summary>
        /// Builds the model for deleting one set of VSC credentials bound to the given workstation.
        /// This is the only deletion path here whose processor gets the Bluetooth service.
        /// </summary>
        public GenericOperationModel CreateDeletingVscCredentialsModel(VscWsCredentialsModel credentialsModel, string workstationId)
        {
            var processor = new DeleteVscCredentialsProcessor(
                _navigationService,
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
        /// Builds the model for deleting a whole SSO account. Its processor gets the service for
        /// every credential kind this factory holds (VSC, FIDO2, password-based and workstation
        /// accounts) as well as the RSA helper.
        /// </summary>
        public GenericOperationModel CreateDeletingSSOAccountModel(SSOAccountModel sSOAccountModel)
        {
            var processor = new DeleteSSOAccountProcessor(
                _RSAKeysHelper,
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

        public GenericOperationModel CreatePCUnlockModel(PCUnlockParams pcUnlockParams)
        {
            // The IsOnlyBleUnlock flag selects which PCUnlockProcessor constructor is used. The
            // BLE-only constructor gets no HES connections manager, SignalR service, SSO account
            // service or FIDO2 credential store, while the other one gets all four. Both branches
            // then build their model from the same pcUnlockParams.
            if (pcUnlockParams.IsOnlyBleUnlock)
            {
                var processor = new PCUnlockProcessor(
                    _vscAuthCredentialsService,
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
                var processor = new PCUnlockProcessor(
                    _vscAuthCredentialsService,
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
        /// Builds the legacy SSO authorization model from a session id and the account it applies
        /// to.
        /// </summary>
        public GenericOperationModel CreateLegacySSOAuthModel(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
        {
            var processor = new LegacySSOAuthorizationProcessor(
                _hesConnectionsManager,
                _valvavanSSOAccountService,
                _fido2CredentialsService,
                _navigationService,
                _diagnosticService,
                _log);

            return processor.GetModel(sessionId, valvavanSSOAccount);
        }

        /// <summary>
        /// Builds the model for the current SSO authorization. The FIDO2 assertion options, the
        /// selected credential, the url, the requestId and the returnToBrowser flag are packed into
        /// one parameter object, and returnToBrowser is false by default.
        /// </summary>
        public GenericOperationModel CreateSSOAuthorizationModel(Fido2NetLib.AssertionOptions assertionOptions, AuthenticatorFido2Credential authenticatorFido2Credential, string url, string requestId, bool returnToBrowser = false)
        {
            var processor = new SSOAuthorizationProcessor(
                _fido2CredentialsService,
                _signInRequestCoordinator,
                _webApiClient,
                _navigationService,
                _diagnosticService,
                _ssoAccountSynchronizationService,
                _serverInitializationCoordinator,
                _browserForegroundService,
                _log);

            return processor.GetModel(new SSOAuthorizationParams(assertionOptions, authenticatorFido2Credential, url, requestId, returnToBrowser));
        }

        public GenericOperationModel CreateSSOV3ToV4MigrationModel(
            Fido2NetLib.AssertionOptions assertionOptions,
            string url,
            string originalRequestId,
            ValvavanSSOAccountModel v3Account,
            bool returnToBrowser = false)
        {
            // The factory passes itself as one of the processor's dependencies, next to the
            // notification and browser-foreground services.
            var processor = new SSOV3ToV4MigrationProcessor(
                _webApiClient,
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
        /// Builds a migration processor with exactly the same dependencies as
        /// CreateSSOV3ToV4MigrationModel, but asks it for the PC-unlock model instead of the
        /// browser-sign-in model, using only the unlock parameters.
        /// </summary>
        public GenericOperationModel CreateSSOV3ToV4MigrationForPcUnlockModel(PCUnlockParams pcUnlockParams)
        {
            var processor = new SSOV3ToV4MigrationProcessor(
                _webApiClient,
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

            return processor.GetPcUnlockModel(pcUnlockParams);
        }
    }
}
