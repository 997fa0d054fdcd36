using CyneZa.Communication.ServerMessaging;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SsoAccounts.Models;
using CyneZa.Modules.SsoAccounts.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages;
using CyneZa.Procedures;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.OperationsProcessors;

/// <summary>
/// Deletes an SSO account. Every workstation credential linked to it by ServerAccountId goes first,
/// then the account itself from the Valvavan or FIDO2 store. Any exception stops the remaining
/// steps and goes to the error handler together with OnError.
/// </summary>
class DeleteSSOAccountProcessor
{
    readonly RSAKeysHelper _rsaKeysHelper;
    readonly IVscWsCredentialsService _credentialsService;
    readonly IHesConnectionsManager _hesConnectionsManager;
    readonly ISignalRConnectionService _signalRConnectionService;
    readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    readonly IPhoneInfoService _phoneInfoService;
    readonly IDiagnosticService _diagnosticService;
    readonly INavigationService _navigationService;
    readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    readonly IWorkstationAccountsService _workstationAccountsService;
    readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
    readonly IUserProfileService _userProfileService;
    readonly ILogger _log;
    public DeleteSSOAccountProcessor(RSAKeysHelper rsaKeysHelper,
        INavigationService navigationService,
        IVscWsCredentialsService credentialsService,
        IHesConnectionsManager hesConnectionsManager,
        ISignalRConnectionService signalRConnectionService,
        IValvavanSSOAccountService valvavanSSOAccountService,
        IPhoneInfoService phoneInfoService,
        IDiagnosticService diagnosticService,
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        IWorkstationAccountsService workstationAccountsService,
        IPasswordBasedWsCredentialsService passwordBasedAccountsService,
        IUserProfileService userProfileService,
        ILogger log)
    {
        _rsaKeysHelper = rsaKeysHelper;
        _navigationService = navigationService;
        _credentialsService = credentialsService;
        _hesConnectionsManager = hesConnectionsManager;
        _signalRConnectionService = signalRConnectionService;
        _valvavanSSOAccountService = valvavanSSOAccountService;
        _phoneInfoService = phoneInfoService;
        _diagnosticService = diagnosticService;
        _fido2CredentialsService = fido2CredentialsService;
        _workstationAccountsService = workstationAccountsService;
        _passwordBasedAccountsService = passwordBasedAccountsService;
        _userProfileService = userProfileService;
        _log = log;
    }

    public GenericOperationModel GetModel(SSOAccountModel sSOAccountModel)
    {
        return new GenericOperationModel(sSOAccountModel.UserName, LocalizedResources.Instance["SSOAccount.DeleteConfirmationPopup.Content"],
            action: () => Start(sSOAccountModel),
            onSuccess: OnSuccess);
    }

    /// <summary>
    /// Runs only after a successful deletion. It closes the account info page, then navigates back.
    /// </summary>
    async Task OnSuccess()
    {
        await _navigationService.Close<SSOAccountInfoPage>(true);
        await _navigationService.NavigateBack();
    }

    Task<OperationResult> Start(SSOAccountModel sSOAccountModel)
    {
        return ErrorsHandler.HandleHesServerOperationErrors(async () =>
        {
            // Delete associated Workstation accounts and VSC files
            var workstations = await _workstationAccountsService.GetAllWorkstationAccounts();

            // Workstation credentials are removed before the account, because the HES lookup below
            // reads the account from the Valvavan store, and it must still be there.
            foreach (var workstation in workstations)
            {
                foreach (var credential in workstation.AssignedCredentials)
                {
                    // Only credentials pointing at this account are touched. Types other than VSC
                    // and password-based are left as they are.
                    if (credential.ServerAccountId == sSOAccountModel.Id)
                    {
                        if (credential is VscWsCredentialsModel vscModel)
                        {
                            // VSC account - delete credentials first, then mobile authorization
                            await _credentialsService.DeleteVscCredentialsAsync(vscModel);

                            // Cloud-server VSC credentials need no HES step. Only server-hosted
                            // ones are also disabled on the server.
                            if (!vscModel.IsCloudServer)
                            {
                                // Get mobile authorization info for HES cleanup
                                IEnumerable<ValvavanSSOAccountModel> HesSsoAccounts = await _valvavanSSOAccountService.GetAll();
                                // Looked up by the id of the account being deleted, which is why
                                // this has to run before the account's own deletion further down.
                                ValvavanSSOAccountModel ssoAccount = HesSsoAccounts.FirstOrDefault(a => a.Id == vscModel.ServerAccountId);

                                var serverMsgr = await _hesConnectionsManager.GetServerMessenger(ssoAccount);
                                string deviceUniqueId = _phoneInfoService.GetId();
                                var disableVscAuth = new DisableVscAuthProc(workstation.WorkstationId, _credentialsService, serverMsgr, _log);
                                // Disables the VSC authorization on the server for this
                                // workstation and this device, using the account's SwVaultId.
                                bool disableVscAuthSuccess = await disableVscAuth.Run(vscModel, ssoAccount.SwVaultId, deviceUniqueId);

                                _diagnosticService.TrackEvent("DeletedWsAccount", null);
                            }
                        }
                        else if (credential is PasswordBasedWsCredentialsModel pwdModel)
                        {
                            // Password-based account - delete credentials and cleanup
                            await _passwordBasedAccountsService.DeleteAccountAsync(pwdModel);
                            _diagnosticService.TrackEvent("DeletedWsAccount", null);
                        }
                    }
                }
            }

            // Delete account based on type
            if (sSOAccountModel.IsValvavanSSOAccount)
            {
                // HES account - delete from separate DB, connections, and RSA keys
                await _valvavanSSOAccountService.Delete(sSOAccountModel.Id);
                // The connection is keyed by server name and account id.
                await _hesConnectionsManager.RemoveConnection(sSOAccountModel.ServerName, sSOAccountModel.Id);

                // The RSA keys are named "Valvavan_" plus the account id. Deletion only finds them
                // if this matches the name they were created under.
                var keysName = $"Valvavan_{sSOAccountModel.Id}";
                _rsaKeysHelper.DeleteKeys(keysName);
            }
            else
            {
                // FIDO2 account - delete from FIDO2 DB with full cleanup
                await _fido2CredentialsService.DeleteWithCleanupAsync(sSOAccountModel.Id, sSOAccountModel.ServerName);
            }

            return new OperationResult(true, message: LocalizedResources.Instance["Label.DeleteConfirmationPage.Result.Success"], 3000);
        }, onError: OnError);
    }

    /// <summary>
    /// The error type and message are also sent to diagnostics, in addition to the log.
    /// </summary>
    private void OnError(Exception ex)
    {
        _log.LogError(ex, $"Exception when trying to delete VSC credentials");

        var parameters = new Dictionary<string, string>
        {
            { "Message", ex.Message },
            { "ErrorType", ex.GetType().FullName }
        };
        _diagnosticService.TrackError(ex, parameters);
    }
}
