/*
 * Signs in to a HES server with the stored software vault of an existing Valvavan account, using a
 * session id supplied by the caller. GetModel builds a confirmation operation showing the user
 * name and the server host, and Start performs the sign-in inside
 * ErrorsHandler.HandleHesServerOperationErrors. OnError logs the failure and records it in
 * diagnostics; OnSuccess switches to the Workstations tab. After the handler returns, on success
 * or on a handled failure, Start removes the account's HES connection.
 */
using CyneZa.Communication;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.SSO;

/// <summary>
/// This class is responsible for authorizing with legacy SSO services over mobile SWV login
/// </summary>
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

    public GenericOperationModel GetModel(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
    {
        // The host comes from parsing ServerUrl as a Uri, so a malformed URL throws while the
        // model is being built, before Start can run.
        return new GenericOperationModel(valvavanSSOAccount.UserName,
                                        string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"], new Uri(valvavanSSOAccount.ServerUrl).Host),
                                        () =>
                                        {
                                            return Start(sessionId, valvavanSSOAccount);
                                        },
                                        OnSuccess, null, false, true, false);
    }

    private async Task<OperationResult> Start(string sessionId, ValvavanSSOAccountModel valvavanSSOAccount)
    {
        var result = await ErrorsHandler.HandleHesServerOperationErrors(
            async () =>
            {
                _log.LogInformation($"Started SSO authorization on HES with address {valvavanSSOAccount.ServerUrl}");

                // The connection is obtained for this account and used for the single
                // authorization call below.
                var hesConnection = await _hesConnectionsManager.GetHesConnection(valvavanSSOAccount);

                // The server receives the session id together with the account's software vault id
                // and user id.
                await hesConnection.SoftwareVaultAuth(sessionId, valvavanSSOAccount.SwVaultId, valvavanSSOAccount.UserId);

                // The last logon time is stored in device local time and only after the server
                // call succeeded.
                await _valvavanSSOAccountService.UpdateLastLogonDateTime(valvavanSSOAccount.Id, DateTime.Now);

                _log.LogInformation($"Successfully finished SSO authorization on HES with address {valvavanSSOAccount.ServerUrl}");

                _diagnosticService.TrackEvent("SuccessfulSSOSignIn");

                // Runs after the success event is tracked, so an exception here still reaches
                // OnError and FailedSSOSignIn is tracked as well.
                await _fido2CredentialsService.HandleV4ServerRollbackAsync(valvavanSSOAccount.Id, valvavanSSOAccount.ServerUrl);
                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"]);
            },
            ex =>
            {
                OnError(ex);
            });

        // Outside the error handler, so the connection is removed whether authorization succeeded
        // or failed; it is keyed by ServerUrl and account Id.
        await _hesConnectionsManager.RemoveConnection(valvavanSSOAccount.ServerUrl, valvavanSSOAccount.Id);

        return result;
    }

    /// <summary>
    /// Logs the exception and records both the error and a FailedSSOSignIn event.
    /// </summary>
    private void OnError(Exception ex)
    {
        _log.LogError(ex, $"Exception when trying to authorize with legacy SSO");

        _diagnosticService.TrackError(ex);
        _diagnosticService.TrackEvent("FailedSSOSignIn");
    }

    /// <summary>
    /// After a successful sign-in the user lands on the Workstations tab.
    /// </summary>
    private async Task OnSuccess()
    {
        await _navigationService.NavigateToTab(TabPages.Workstations);
    }
}
