/*
 * Deletes an SSO account after a confirmation popup, together with the workstation credentials
 * that point to it. GetModel wraps Start in a GenericOperationModel that shows the account's user
 * name and a localized prompt. Start runs inside ErrorsHandler.HandleHesServerOperationErrors,
 * which passes exceptions to OnError for logging and diagnostics, while OnSuccess closes the
 * account info page and navigates back. Start first walks the credentials of every workstation
 * account, unlinking or deleting those that reference the account, and only then removes the
 * account itself. That is either the Valvavan account record with its HES connection and RSA keys,
 * or its FIDO2 credentials.
 */
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Procedures;
using CyneZa.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.SSO;

internal class DeleteSSOAccountProcessor
{
    private readonly RSAKeysHelper _rsaKeysHelper;
    private readonly IVscWsCredentialsService _credentialsService;
    private readonly IHesConnectionsManager _hesConnectionsManager;
    private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    private readonly IPhoneInfoService _phoneInfoService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly INavigationService _navigationService;
    private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    private readonly IWorkstationAccountsService _workstationAccountsService;
    private readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
    private readonly ILogger _log;

    public DeleteSSOAccountProcessor(
        RSAKeysHelper rsaKeysHelper,
        INavigationService navigationService,
        IVscWsCredentialsService credentialsService,
        IHesConnectionsManager hesConnectionsManager,
        IValvavanSSOAccountService valvavanSSOAccountService,
        IPhoneInfoService phoneInfoService,
        IDiagnosticService diagnosticService,
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        IWorkstationAccountsService workstationAccountsService,
        IPasswordBasedWsCredentialsService passwordBasedAccountsService,
        ILogger log)
    {
        _rsaKeysHelper = rsaKeysHelper;
        _navigationService = navigationService;
        _credentialsService = credentialsService;
        _hesConnectionsManager = hesConnectionsManager;
        _valvavanSSOAccountService = valvavanSSOAccountService;
        _phoneInfoService = phoneInfoService;
        _diagnosticService = diagnosticService;
        _fido2CredentialsService = fido2CredentialsService;
        _workstationAccountsService = workstationAccountsService;
        _passwordBasedAccountsService = passwordBasedAccountsService;
        _log = log;
    }

    /// <summary>
    /// The lambda defers Start until the operation model invokes it, so building the model deletes
    /// nothing; the account model is captured and used as it is when the operation runs.
    /// </summary>
    public GenericOperationModel GetModel(SSOAccountModel sSOAccountModel)
    {

        return new GenericOperationModel(sSOAccountModel.UserName,
                                        LocalizedResources.Instance["SSOAccount.DeleteConfirmationPopup.Content"],
                                        () =>
                                        {
                                            return Start(sSOAccountModel);
                                        },
                                        onSuccess: OnSuccess);
    }
    /// <summary>
    /// The info page of the deleted account is closed first, including a popup over it, and only
    /// then does navigation step back.
    /// </summary>
    private async Task OnSuccess()
    {
        await _navigationService.Close<SSOAccountInfoPage>(closePopup: true);
        await _navigationService.NavigateBack();
    }

    /// <summary>
    /// The handler's task is returned directly; on an exception the OnError callback runs instead
    /// of producing the success result.
    /// </summary>
    private Task<OperationResult> Start(SSOAccountModel sSOAccountModel)
    {
        return ErrorsHandler.HandleHesServerOperationErrors(
            async () =>
            {
                var workstations = await _workstationAccountsService.GetAllWorkstationAccounts();
                foreach (var workstation in workstations)
                {
                    foreach (var credentials in workstation.AssignedCredentials)
                    {
                        // A credential can reference the account through its V3 id, its V4 id or
                        // both, so both ids are compared with the account id.
                        bool isV3Match = credentials.V3SSOAccountId == sSOAccountModel.Id;
                        bool isV4Match = credentials.V4SSOAccountId == sSOAccountModel.Id;

                        if (isV3Match || isV4Match)
                        {
                            // A credential still linked to another account through its other id is
                            // kept and only the matching link is cleared; for example, a V3 match
                            // with a non-empty V4SSOAccountId clears just the V3 link.
                            if ((isV3Match && !string.IsNullOrEmpty(credentials.V4SSOAccountId)) ||
                                (isV4Match && !string.IsNullOrEmpty(credentials.V3SSOAccountId)))
                            {
                                // The last argument, isV3Match, tells the service which of the two
                                // links to clear.
                                await _workstationAccountsService.ClearSSOAccountLinkAsync(credentials.Id, credentials.IsPasswordBased, isV3Match);
                            }
                            else if (credentials is VscWsCredentialsModel vscCredentialsModel)
                            {
                                // Local VSC credentials are deleted before any server call, so
                                // they are gone even when the server step below is skipped.
                                await _credentialsService.DeleteVscCredentialsAsync(vscCredentialsModel);

                                // Only credentials on a non-cloud server also get VSC
                                // authentication disabled through the HES server.
                                if (!vscCredentialsModel.IsCloudServer)
                                {
                                    // The lookup uses the credential's V3 id, and a null result
                                    // skips the server-side disable entirely.
                                    var ssoAccount = await _valvavanSSOAccountService.GetByIdOrNull(vscCredentialsModel.V3SSOAccountId);
                                    if (ssoAccount is not null)
                                    {
                                        IHesMessenger messenger = await _hesConnectionsManager.GetServerMessenger(ssoAccount);
                                        var phoneId = _phoneInfoService.GetId();
                                        // The procedure is scoped to this workstation's id and
                                        // sends through the messenger of the account's own server.
                                        var disableVscAuthProc = new DisableVscAuthProc(workstation.WorkstationId, _credentialsService, messenger, _log);

                                        // Disable Valvavan VSC authentication for PC user
                                        var result = await disableVscAuthProc.Run(vscCredentialsModel, ssoAccount.SwVaultId, phoneId);
                                    }
                                }

                                // One DeletedWsAccount event is tracked per deleted VSC
                                // credential.
                                _diagnosticService.TrackEvent("DeletedWsAccount");
                            }
                            else if (credentials is PasswordBasedWsCredentialsModel passwordBasedCredential)
                            {
                                // Password-based credentials are deleted through their own
                                // service, with the same diagnostic event.
                                await _passwordBasedAccountsService.DeleteAccountAsync(passwordBasedCredential);
                                _diagnosticService.TrackEvent("DeletedWsAccount");
                            }
                        }
                    }
                }

                // if this is a Valvavan SSO account, remove RSA keys
                if (sSOAccountModel.IsValvavanSSOAccount)
                {
                    // The account record, its cached HES connection (keyed by ServerName and Id)
                    // and its RSA keys are removed in that order, after all linked credentials
                    // have been handled.
                    await _valvavanSSOAccountService.Delete(sSOAccountModel.Id);
                    await _hesConnectionsManager.RemoveConnection(sSOAccountModel.ServerName, sSOAccountModel.Id);

                    // The identifier must match the one registration builds from the account id;
                    // for an id "abc" it is "ValvavanAuthKey_abc".
                    string publicKeyIdentifier = "ValvavanAuthKey_" + sSOAccountModel.Id;
                    _rsaKeysHelper.DeleteKeys(publicKeyIdentifier);
                }
                else
                {
                    // Accounts that are not Valvavan SSO accounts are removed through the FIDO2
                    // credentials service, which also takes the server name.
                    await _fido2CredentialsService.DeleteWithCleanupAsync(sSOAccountModel.Id, sSOAccountModel.ServerName);
                }

                // Reached only when every step above completed; an exception partway leaves
                // earlier deletions in place and skips the rest.
                return new OperationResult(true, LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.Success"]);
            },
            ex =>
            {
                OnError(ex);
            });
    }

    /// <summary>
    /// Logs the exception and sends it to diagnostics with its message and full type name as extra
    /// properties.
    /// </summary>
    private void OnError(Exception ex)
    {
        _log.LogError(ex, "Exception when trying to delete VSC credentials");

        var info = new Dictionary<string, string>
        {
            { "Message", ex.Message },
            { "ErrorType", ex.GetType().FullName }
        };
        _diagnosticService.TrackError(ex, info);
    }
}
