/*
 * Signs an already registered Valvavan account in to an HES server for a given session. GetModel
 * builds a confirmation whose operation runs Start. Start opens an HES connection for the account,
 * authenticates the software vault against the session and records the logon time. It then reports
 * success and lets the FIDO2 service handle a V4 server rollback. The connection is removed after
 * the guarded block returns, on success and on failure alike, and failures are logged and reported
 * by OnError.
 */
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using CyneZa.Communication;
using CyneZa.Extensions;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Interfaces.Modules;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Valvavan.SDK.Communication.Utils;
using OtpNet;

namespace CyneZa.Modules.SSO
{
    internal class LegacySSOAuthorizationProcessor
    {
        private readonly INavigationService _navigationService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger _log;

        public LegacySSOAuthorizationProcessor(
            IHesConnectionsManager hesConnectionsManager,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            INavigationService navigationService,
            IDiagnosticService diagnosticService,
            ILogger log)
        {
            _hesConnectionsManager = hesConnectionsManager;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _fido2CredentialsService = fido2CredentialsService;
            _navigationService = navigationService;
            _diagnosticService = diagnosticService;
            _log = log;
        }

        /// <summary>
        /// Only the host of ServerUrl is shown, so scheme, port and path are dropped. A ServerUrl
        /// that is not an absolute URI makes new Uri throw here, before any operation starts.
        /// </summary>
        public GenericOperationModel GetModel(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
        {
            return new GenericOperationModel(
                       title: valvavanSSOAccount.UserName,
                       info: string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"], new Uri(valvavanSSOAccount.ServerUrl).Host),
                       operationTask: () => Start(sessionId, valvavanSSOAccount),
                       onSuccessTask: OnSuccess,
                       null,
                       false,
                       true);
        }

        private async Task<OperationResult> Start(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
        {
            var result = await ErrorsHandler.HandleHesServerOperationErrors(async () =>
            {
                _log.LogInformation($"Started SSO authorization on HES with address {valvavanSSOAccount.ServerUrl}");

                var hes = await _hesConnectionsManager.GetHesConnection(valvavanSSOAccount);
                // This is the sign-in step. Anything it throws skips the rest of the block and
                // goes to OnError.
                await hes.SoftwareVaultAuth(sessionId, valvavanSSOAccount.SwVaultId, valvavanSSOAccount.UserId);

                // Recording the logon time is best effort: a failure is only logged as a warning
                // and does not fail the sign-in. DateTime.Now gives local time.
                try { await _valvavanSSOAccountService.UpdateLastLogonDateTime(valvavanSSOAccount.Id, DateTime.Now); }
                catch (Exception ex) { _log.LogWarning(ex, "Failed to record the last logon time for account {AccountId}", valvavanSSOAccount.Id); }

                _log.LogInformation($"Successfully finished SSO authorization on HES with address {valvavanSSOAccount.ServerUrl}");
                _diagnosticService.TrackEvent("SuccessfulSSOSignIn", null);

                // Runs only after a successful authorization. If it throws, the success event has
                // already been tracked, yet the operation still ends in OnError.
                await _fido2CredentialsService.HandleV4ServerRollbackAsync(valvavanSSOAccount.Id, valvavanSSOAccount.ServerUrl);

                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);

            }, OnError);

            // Clean-up client on success and error
            await _hesConnectionsManager.RemoveConnection(valvavanSSOAccount.ServerUrl, valvavanSSOAccount.Id);
            
            // Whatever ErrorsHandler produced, success or failure, is returned only after the
            // connection cleanup above.
            return result;
        }

        /// <summary>
        /// Reports the exception and also a separate FailedSSOSignIn event.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to authorize with legacy SSO");
            _diagnosticService.TrackError(ex, null);
            _diagnosticService.TrackEvent("FailedSSOSignIn", null);
        }

        private async Task OnSuccess()
        {
            // After a successful sign-in the user is taken to the Workstations tab.
            await _navigationService.NavigateToTab(TabPages.Workstations);
        }
    }
}
