/*
 * Builds the confirmation model for an SSO sign-in and supplies the work it runs. GetModel wraps
 * Start and OnSuccess as delegates in a GenericOperationModel. When started, Start first makes
 * sure the server for the credential's account is initialized. It then builds a sign-in request
 * from the assertion options and posts it to the server. If the server accepts it, Start records
 * the last logon time and a success event. Failures go through
 * ErrorsHandler.HandleCloudServerOperationErrors, which is given OnError and an
 * account-synchronization callback. OnSuccess passes the ReturnToBrowser flag to a
 * SignInEndingRouter that finishes the flow.
 */
using Valvavan.BLE.Common.Exceptions;
using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.SSO
{
    internal class SSOAuthorizationProcessor
    {
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IFido2SignInRequestCoordinator _signInRequestCoordinator;
        private readonly IWebApiClient _webApiClient;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
        /// <summary>
        /// Created in the constructor rather than injected, so the navigation and
        /// browser-foreground services are only reachable through it.
        /// </summary>
        private readonly SignInEndingRouter _endingRouter;
        private readonly ILogger _log;

        public SSOAuthorizationProcessor(
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IFido2SignInRequestCoordinator signInRequestCoordinator,
            IWebApiClient webApiClient,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IServerInitializationCoordinator serverInitializationCoordinator,
            IBrowserForegroundService browserForegroundService,
            ILogger log)
        {
            _endingRouter = new SignInEndingRouter(navigationService, browserForegroundService, log);
            _fido2CredentialsService = fido2CredentialsService;
            _signInRequestCoordinator = signInRequestCoordinator;
            _webApiClient = webApiClient;
            _diagnosticService = diagnosticService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _log = log;
        }

        public GenericOperationModel GetModel(SSOAuthorizationParams authorizationParams)
        {
            return new GenericOperationModel(authorizationParams.AuthenticatorFido2Credential.DisplayName,
                                    string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"], new Uri(authorizationParams.Url).Host),
                                    () => Start(authorizationParams),
                                    () => OnSuccess(authorizationParams),
                                    null,
                                    false,
                                    true,
                                    false);
        }

        private Task<OperationResult> Start(SSOAuthorizationParams authorizationParams)
        {
            // The credential Id acts as the account id. It is captured both by the main operation
            // and by the server-action callback below.
            string accountId = authorizationParams.AuthenticatorFido2Credential.Id;

            return ErrorsHandler.HandleCloudServerOperationErrors(
                 async () =>
                 {
                     bool serverInitialized = await _serverInitializationCoordinator.EnsureInitializedAsync(accountId);
                     // Initialization failure returns a failed result instead of throwing. No
                     // sign-in request is built or sent in that case.
                     if (!serverInitialized)
                     {
                         return new OperationResult(false, LocalizedResources.Instance["Label.ProgressIndicatorPage.ServerInitializationFailed"], 5000, "", null, null);
                     }

                     _log.LogInformation("Started SSO authorization on server " + authorizationParams.Url);

                     // Runs only after the server is initialized. The request it returns is
                     // exactly what gets posted to the server next.
                     CyneZaSignInRequest cyneZaAssertionResponse = await _signInRequestCoordinator
                         .BuildSignInRequestAndPersistCounterAsync(accountId,
                                                                   authorizationParams.AssertionOptions,
                                                                   authorizationParams.Url);

                     bool success = await _webApiClient.Fido2SignInRequest(authorizationParams.Url,
                                                                          authorizationParams.RequestId,
                                                                          cyneZaAssertionResponse);

                     // The last logon time and the success event are recorded only after the
                     // server has accepted the request.
                     if (success)
                     {
                         _log.LogInformation("Successfully finished SSO authorization on cloud server " + authorizationParams.Url);
                         await _fido2CredentialsService.UpdateLastLogonDateTime(accountId);

                         _diagnosticService.TrackEvent("SuccessfulSSOSignIn", null);
                         return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000, "", null, null);
                     }
                     else
                         throw new LocalizationException("Exception.Server");
                 },
                 (ex) => OnError(ex),
                 onServerActionException: async (ex) => { if (!string.IsNullOrEmpty(accountId)) await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId); });
        }

        /// <summary>
        /// Logs the failure and reports it to diagnostics twice: once as an error with the
        /// exception, once as a "FailedSSOSignIn" event.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to authorize with SSO");
            _diagnosticService.TrackError(ex, null);
            _diagnosticService.TrackEvent("FailedSSOSignIn", null);
        }

        /// <summary>
        /// ReturnToBrowser defaults to false in the params record. The router uses it to decide how
        /// the sign-in ends.
        /// </summary>
        private Task OnSuccess(SSOAuthorizationParams authorizationParams)
        {
            return _endingRouter.EndAsync(authorizationParams.ReturnToBrowser);
        }
    }
}
