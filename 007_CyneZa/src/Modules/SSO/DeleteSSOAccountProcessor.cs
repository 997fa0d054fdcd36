/*
 * Deletes one SSO account together with the workstation credentials that depend on it. GetModel
 * wraps Start and OnSuccess into a confirmation operation. Start walks every workstation's
 * assigned credentials and either clears this account's link or deletes the credentials. It then
 * removes the account itself: a Valvavan account loses its stored record, HES connection and RSA
 * key pair, and any other account goes through the FIDO2 passkey service. Exceptions inside Start
 * are routed by ErrorsHandler to OnError, and OnSuccess is passed as the success step that leaves
 * the account's info page.
 */
using Valvavan.SDK.Communication.HES.DTO;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Procedures;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.SSO
{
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

        public DeleteSSOAccountProcessor(RSAKeysHelper rsaKeysHelper,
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
        /// The user name becomes the title. Building the model deletes nothing, because Start runs
        /// only when the model invokes its operation task.
        /// </summary>
        public GenericOperationModel GetModel(Models.SSOAccountModel sSOAccountModel)
        {
            return new GenericOperationModel(
                    title: sSOAccountModel.UserName,
                    info: LocalizedResources.Instance["SSOAccount.DeleteConfirmationPopup.Content"],
                    operationTask: () => Start(sSOAccountModel),
                    onSuccessTask: OnSuccess);
        }

        /// <summary>
        /// Closes the account info page first and only then steps back one level in navigation.
        /// </summary>
        private async Task OnSuccess()
        {
            await _navigationService.Close<SSOAccountInfoPage>(true);
            await _navigationService.NavigateBack();
        }

        /// <summary>
        /// All of this runs inside HandleHesServerOperationErrors, so an exception at any step goes
        /// to OnError. Steps finished before the exception stay done, for example credentials
        /// already deleted earlier in the loop.
        /// </summary>
        private Task<OperationResult> Start(Models.SSOAccountModel sSOAccountModel)
        {
            return ErrorsHandler.HandleHesServerOperationErrors(async () =>
            {
                var workstations = await _workstationAccountsService.GetAllWorkstationAccounts();

                foreach (var workstation in workstations)
                {
                    foreach (var ws in workstation.AssignedCredentials)
                    {
                        // Credentials can point at the account through either the V3 or the V4 id,
                        // so every assigned credential on every workstation is checked against
                        // both.
                        var isV3 = ws.V3SSOAccountId == sSOAccountModel.Id;
                        var isV4 = ws.V4SSOAccountId == sSOAccountModel.Id;

                        if (isV3 || isV4)
                        {
                            // The credentials are still linked to another SSO account:
                            // just drop the link and keep the credentials.
                            var hasOtherSsoLink = (isV3 && !string.IsNullOrEmpty(ws.V4SSOAccountId))
                                               || (isV4 && !string.IsNullOrEmpty(ws.V3SSOAccountId));

                            // Example: deleting account "a" from credentials with V3SSOAccountId
                            // "a" and V4SSOAccountId "b" gives isV3 true and a non-empty V4 id.
                            // Only the V3 link is cleared and the next credential is checked. If
                            // V4SSOAccountId were empty, the credentials themselves would be
                            // deleted below.
                            if (hasOtherSsoLink)
                            {
                                // isV3 tells the service which of the two links to clear; the
                                // credential id and IsPasswordBased are passed along with it.
                                await _workstationAccountsService.ClearSSOAccountLinkAsync(ws.Id, ws.IsPasswordBased, isV3);
                                continue;
                            }

                            // Only VSC and password-based credentials are removed; an assigned
                            // credential of any other type keeps its link and is left as is.
                            var vscWsCredentials = ws as VscWsCredentialsModel;
                            if (vscWsCredentials != null)
                            {
                                // Remove the VSC credentials from the local database
                                await _credentialsService.DeleteVscCredentialsAsync(vscWsCredentials);

                                // Notify an HES server that credentials are no longer present
                                if (!vscWsCredentials.IsCloudServer)
                                {
                                    // The server notification is skipped when no stored account
                                    // matches this id; by then the local delete has already
                                    // happened.
                                    var ssoAccount = await _valvavanSSOAccountService.GetByIdOrNull(vscWsCredentials.V3SSOAccountId);

                                    if (ssoAccount != null)
                                    {
                                        var serverMessenger = await _hesConnectionsManager.GetServerMessenger(ssoAccount);
                                        var clientId = _phoneInfoService.GetId();
                                        // A new procedure is built for each credential, bound to
                                        // the workstation being scanned and to a messenger for the
                                        // account's server. The loop goes on whatever Run returns;
                                        // only an exception ends it.
                                        var procedure = new DisableVscAuthProc(workstation.WorkstationId, _credentialsService, serverMessenger, _log);
                                        var authSuccess = await procedure.Run(vscWsCredentials, ssoAccount.SwVaultId, clientId);
                                    }
                                }

                                // Tracked for each deleted VSC credential, whether or not a server
                                // was notified.
                                _diagnosticService.TrackEvent("DeletedWsAccount", null);
                            }
                            else
                            {
                                var passwordBasedCredentials = ws as PasswordBasedWsCredentialsModel;
                                if (passwordBasedCredentials != null)
                                {
                                    await _passwordBasedAccountsService.DeleteAccountAsync(passwordBasedCredentials);
                                    _diagnosticService.TrackEvent("DeletedWsAccount", null);
                                }
                            }
                        }
                    }
                }

                // A Valvavan account owns a local RSA key pair and an HES connection. Any other
                // account is backed by a FIDO2 passkey.
                if (sSOAccountModel.IsValvavanSSOAccount)
                {
                    // The account record goes only after all its credentials, followed by its HES
                    // connection and then its RSA key pair.
                    await _valvavanSSOAccountService.Delete(sSOAccountModel.Id);
                    await _hesConnectionsManager.RemoveConnection(sSOAccountModel.ServerName, sSOAccountModel.Id);

                    // Delete local keys for valvavan sso account
                    var keyName = "ValvavanAuthKey_" + sSOAccountModel.Id;
                    // The name must match the one built at registration. For account id "abc" it
                    // is "ValvavanAuthKey_abc". A different name would leave the key pair behind.
                    _rsaKeysHelper.DeleteKeys(keyName);
                }
                else
                {
                    // Delete Fido2 passkey for V4 auth account with cleanup
                    await _fido2CredentialsService.DeleteWithCleanupAsync(sSOAccountModel.Id, sSOAccountModel.ServerName);
                }

                // Reached only when no step threw; 3000 is passed as the third argument, as the
                // sign-in processor also does.
                return new OperationResult(true, LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.Success"], 3000);

            }, OnError);
        }

        /// <summary>
        /// Logs the exception and reports it with its message and full type name as extra headers,
        /// for example ErrorType "System.InvalidOperationException".
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to delete VSC credentials");

            var headers = new Dictionary<string, string>
            {
                ["Message"] = ex.Message,
                ["ErrorType"] = ex.GetType().FullName
            };

            _diagnosticService.TrackError(ex, headers);
        }
    }
}
