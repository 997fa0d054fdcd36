/*
 * Runs one SSO sign-in with a stored FIDO2 credential and reports the outcome as an operation
 * model. GetModel builds a confirmation model. Its start callback runs Start, and its success
 * callback hands off to SignInEndingRouter. Start opens a data-session flow and makes sure the
 * account's server is initialized. Then, under a credential lease, it builds and persists a signed
 * sign-in request and sends it to the server. Errors from that work go to the shared error
 * handler, which is given OnError and a server-rejection callback that passes the exception on to
 * account synchronization.
 */
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Modules.SSO.Services;
using CyneZa.Interfaces.Services;
using CyneZa.Exceptions;
using CyneZa.Models;
using CyneZa.Localization;
using CyneZa.Communication;
using CyneZa.Modules.AppStartup;
using CyneZa.Sessions;

namespace CyneZa.Modules.SSO
{
    class SSOAuthorizationProcessor
    {
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IFido2SignInRequestCoordinator _signInRequestCoordinator;
        private readonly IWebApiClient _webApiClient;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
        private readonly IServerInitializationCoordinator _serverInitializationCoordinator;
        /// <summary>
        /// Created here rather than injected, and the only user of the navigation and
        /// browser-foreground services passed to the constructor.
        /// </summary>
        private readonly SignInEndingRouter _endingRouter;
        private readonly DataSessions _dataSessions;
        private readonly CredentialGate _credentialGate;
        private readonly Microsoft.Extensions.Logging.ILogger _log;

        public SSOAuthorizationProcessor(
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IFido2SignInRequestCoordinator signInRequestCoordinator,
            IWebApiClient webApiClient,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ISSOAccountSynchronizationService ssoAccountSynchronizationService,
            IServerInitializationCoordinator serverInitializationCoordinator,
            IBrowserForegroundService browserForegroundService,
            DataSessions dataSessions,
            CredentialGate credentialGate,
            Microsoft.Extensions.Logging.ILogger log)
        {
            _dataSessions = dataSessions;
            _credentialGate = credentialGate;
            _endingRouter = new SignInEndingRouter(navigationService, browserForegroundService, log);
            _fido2CredentialsService = fido2CredentialsService;
            _signInRequestCoordinator = signInRequestCoordinator;
            _webApiClient = webApiClient;
            _diagnosticService = diagnosticService;
            _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
            _serverInitializationCoordinator = serverInitializationCoordinator;
            _log = log;
        }

        /// <summary>
        /// Builds the confirmation model with the credential's display name and a localized prompt
        /// formatted with the host part of Url. new Uri throws if Url is not an absolute URI, so a
        /// bad Url fails here before any sign-in starts. Both callbacks capture the same params, so
        /// Start and OnSuccess act on exactly what was shown.
        /// </summary>
        public GenericOperationModel GetModel(SSOAuthorizationParams authorizationParams)
        {
            return new GenericOperationModel(authorizationParams.AuthenticatorFido2Credential.DisplayName,
                                             string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"],
                                             new Uri(authorizationParams.Url).Host),
                                             () => Start(authorizationParams),
                                             () => OnSuccess(authorizationParams),
                                             null, false, true, false);
        }

        private Task<OperationResult> Start(SSOAuthorizationParams authorizationParams)
        {
            // The credential's Id is the account key for initialization, the lease, the request
            // builder and the rejection handling.
            var accountId = authorizationParams.AuthenticatorFido2Credential.Id;

            return ErrorsHandler.HandleCloudServerOperationErrors(
                        async () =>
                        {
                            // The flow is disposed when the delegate returns or throws, so every
                            // step below runs inside it.
                            using var flow = _dataSessions.BeginFlow();

                            var isServerInitialized = await _serverInitializationCoordinator.EnsureInitializedAsync(accountId);
                            // An uninitialized server ends the attempt with a failed result rather
                            // than an exception, so OnError and its diagnostics are not triggered
                            // for this case.
                            if (!isServerInitialized)
                                return new OperationResult(false, LocalizedResources.Instance["Label.ProgressIndicatorPage.ServerInitializationFailed"], 5000, "");

                            _log.LogInformation("Started SSO authorization on server " + authorizationParams.Url);

                            // The lease token goes to both the request build and the network call,
                            // so a stop on the lease can reach either step.
                            using var lease = _credentialGate.EnterLease(accountId);
                            bool isSignedIn;
                            try
                            {
                                // As its name states, the counter is persisted while the request
                                // is built, so this call must finish before the request is sent.
                                CyneZa.Communication.DTO.CyneZaSignInRequest cyneZaSignInRequest = await _signInRequestCoordinator.BuildSignInRequestAndPersistCounterAsync(
                                    accountId,
                                    authorizationParams.AssertionOptions,
                                    authorizationParams.Url,
                                    lease.Token);

                                isSignedIn = await _webApiClient.Fido2SignInRequest(
                                    authorizationParams.Url,
                                    authorizationParams.RequestId,
                                    cyneZaSignInRequest,
                                    lease.Token);
                            }
                            catch (Exception ex) when (lease.IsStopped)
                            {
                                _log.LogInformation("SSO authorization for account {AccountId} stopped by a wipe or an account change", accountId);
                                // The filter only matches once the lease reports it was stopped.
                                // In that case the exception is rethrown as the lease's own
                                // stopped exception, wrapping the original. Any other exception
                                // passes through unchanged to the error handler.
                                throw lease.CreateStoppedException(ex);
                            }

                            if (isSignedIn)
                            {
                                _log.LogInformation("Successfully finished SSO authorization on cloud server " + authorizationParams.Url);

                                // Update last logon time
                                try
                                {
                                    // A failure here only logs a warning, and the sign-in still
                                    // counts as successful.
                                    await _fido2CredentialsService.UpdateLastLogonDateTime(accountId);
                                }
                                catch (Exception e)
                                {
                                    _log.LogWarning(e, "Failed to record the last logon time for account {AccountId}", accountId);
                                }

                                _diagnosticService.TrackEvent("SuccessfulSSOSignIn");

                                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000, "");
                            }

                            // A false reply from the server is turned into an exception so it
                            // follows the same error path as a transport failure.
                            throw new LocalizationException("Exception.Server");
                        },
                        onError: OnError,
                        onServerActionException: async (ex) =>
                        {
                            _log.LogError(ex, "Server rejected SSO sign-in for account {AccountId}", accountId);
                            // The rejection is always logged, but synchronization only runs when
                            // the account key is non-empty.
                            if (!string.IsNullOrEmpty(accountId))
                            {
                                await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
                            }
                        });
        }

        /// <summary>
        /// Serves as the onError callback: it logs the failure and records both the error and a
        /// FailedSSOSignIn event.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to authorize with SSO");
            _diagnosticService.TrackError(ex);
            _diagnosticService.TrackEvent("FailedSSOSignIn");
        }

        /// <summary>
        /// Runs after a successful Start. ReturnToBrowser, false unless set, is forwarded so the
        /// router decides how the sign-in ends.
        /// </summary>
        private Task OnSuccess(SSOAuthorizationParams authorizationParams)
        {
            return _endingRouter.EndAsync(authorizationParams.ReturnToBrowser);
        }
    }
}
