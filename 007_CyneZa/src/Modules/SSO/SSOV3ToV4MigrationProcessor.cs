using Fido2NetLib;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Valvavan.SDK.Communication.HES.DTO;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.SSO;

/// <summary>
/// Handles migration from SSO v3 to v4 and returns a GenericOperationModel for UI flow
/// </summary>
class SSOV3ToV4MigrationProcessor
{
    readonly IWebApiClient _webApiClient;
    readonly RSAKeysHelper _rsaKeysHelper;
    readonly IGenericOperationsFactory _genericOperationsFactory;
    readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    readonly INotificationService _notificationService;
    readonly IWorkstationAccountsService _workstationAccountsService;
    readonly INavigationService _navigationService;
    readonly IDiagnosticService _diagnosticService;
    readonly SignInEndingRouter _endingRouter;
    readonly ILogger _log;

    public SSOV3ToV4MigrationProcessor(
        IWebApiClient webApiClient,
        RSAKeysHelper rsaKeysHelper,
        IGenericOperationsFactory genericOperationsFactory,
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        IValvavanSSOAccountService valvavanSSOAccountService,
        INotificationService notificationService,
        IWorkstationAccountsService workstationAccountsService,
        INavigationService navigationService,
        IDiagnosticService diagnosticService,
        IBrowserForegroundService browserForegroundService,
        ILogger log)
    {
        _endingRouter = new SignInEndingRouter(navigationService, browserForegroundService, log);
        _webApiClient = webApiClient;
        _rsaKeysHelper = rsaKeysHelper;
        _genericOperationsFactory = genericOperationsFactory;
        _fido2CredentialsService = fido2CredentialsService;
        _valvavanSSOAccountService = valvavanSSOAccountService;
        _notificationService = notificationService;
        _workstationAccountsService = workstationAccountsService;
        _navigationService = navigationService;
        _diagnosticService = diagnosticService;
        _log = log;
    }

    public GenericOperationModel GetModel(
        AssertionOptions assertionOptions,
        string url,
        string originalRequestId,
        ValvavanSSOAccountModel v3Account,
        bool returnToBrowser = false)
    {
        return new GenericOperationModel(
            v3Account.UserName,
            string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"], new System.Uri(url).Host),
            () => Start(assertionOptions, url, originalRequestId, v3Account),
            () => OnSuccess(returnToBrowser));
    }

    public GenericOperationModel GetPcUnlockModel(
        PCUnlockParams pcUnlockParams)
    {
        return new GenericOperationModel(
            pcUnlockParams.UnlockingDesktopName,
            string.Format(LocalizedResources.Instance["Label.UnlockConfirmationPage.Content"], pcUnlockParams.WsCredentials.DisplayLogin),
            () => StartPcUnlock(pcUnlockParams),
            () => OnPcUnlockSuccess(pcUnlockParams));
    }

    /// <summary>
    /// Starts the SSO v3→v4 migration process: fetches migration challenge, performs migration, then runs v4 authorization confirmation.
    /// </summary>
    async Task<OperationResult> Start(
        AssertionOptions assertionOptions,
        string url,
        string originalRequestId,
        ValvavanSSOAccountModel v3Account)
    {
        var result = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
        {
            _log.LogInformation($"Started SSO v3→v4 migration on server {url} for v3 account {v3Account.UserName}, id: {v3Account.Id}");

            // Step 1: Get migration challenge
            string challenge = await _webApiClient.GetHes3MigrationChallengeAsync(url);
            var challengeBytes = Convert.FromBase64String(challenge);

            // Step 2: Sign challenge with Valvavan Auth Key (same SPKI binding as v3)
            var alias = "ValvavanAuthKey_" + v3Account.Id;
            var signatureBytes = _rsaKeysHelper.SignData(alias, challengeBytes);

            // Step 3: Exchange for new v4 CredentialIdentity and binary format
            var tokenCredentials = new TokenCredentialsDTO
            {
                RecipientId = v3Account.SwVaultId,
                TokenChallenge = challenge,
                Signature = Convert.ToBase64String(signatureBytes)
            };

            var recognizedResponse = await _webApiClient.Hes3MigrationExchangeAsync(url, tokenCredentials);

            if (string.IsNullOrEmpty(recognizedResponse))
                throw new LocalizationException("Exception.Server");

            // Step 4: Process Authentication v4 to create the FIDO2 credential
            var registrationOperation = _genericOperationsFactory.CreateSSORegistrationModel(url, recognizedResponse, false);
            var registrationResult = await registrationOperation.OperationTask();
            if (!registrationResult.Success)
                return registrationResult;

            var credentialId = registrationResult.ResultData as String;
            if (string.IsNullOrEmpty(credentialId))
            {
                throw new LocalizationException("Toast.Error.CredentialNotFound");
            }

            // Load the newly created v4 credential
            var newCredential = await _fido2CredentialsService.GetFido2Credential(credentialId);
            if (newCredential is null)
                throw new LocalizationException("Toast.Error.CredentialNotFound");

            _log.LogInformation($"new credential {newCredential.RpId}, {newCredential.DisplayName}");

            // Step 5: Run SSO v4 authentication immediately with the new credential
            var authOperation = _genericOperationsFactory.CreateSSOAuthorizationModel(assertionOptions, newCredential, url, originalRequestId, returnToBrowser: false);
            var authResult = await authOperation.OperationTask();
            if (authResult.Success)
            {
                // Mark v3 account as migrated and link it to the new v4 credential
                await _valvavanSSOAccountService.MarkAsMigratedToV4Async(v3Account.Id);
                await _workstationAccountsService.AddV4LinkToWorkstationCredentialsAsync(v3Account.Id, newCredential.Id);

                // Notify that the account was migrated
                string serviceCompany = new System.Uri(url).Host;
                await _notificationService.CreateAsync("Notification.SsoAccountMigratedToV4", newCredential.DisplayName, serviceCompany);

                _log.LogInformation($"Successfully finished SSO v3→v4 migration");

                _diagnosticService.TrackEvent("SuccessfulSSOSignIn");
            }

            return authResult;

        }, OnError);

        return result;
    }

    /// <summary>
    /// Starts the SSO v3→v4 migration for PC unlock: fetches migration challenge, performs migration, then runs Windows unlock.
    /// </summary>
    async Task<OperationResult> StartPcUnlock(PCUnlockParams pcUnlockParams)
    {
        var result = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
        {
            var credential = pcUnlockParams.WsCredentials;

            // Get the v3 account 
            var v3Account = await _valvavanSSOAccountService.GetById(credential.V3SSOAccountId);
            if (v3Account is null)
                throw new LocalizationException("Toast.Error.Authorization");
            var url = credential.ServerUrl;

            _log.LogInformation($"Started SSO v3→v4 migration for PC unlock on server {url} for v3 account {v3Account.UserName}, id: {v3Account.Id}");

            // Step 1: Get migration challenge
            string challenge = await _webApiClient.GetHes3MigrationChallengeAsync(url);
            var challengeBytes = Convert.FromBase64String(challenge);

            // Step 2: Sign challenge with Valvavan Auth Key (same SPKI binding as v3)
            var alias = "ValvavanAuthKey_" + v3Account.Id;
            var signatureBytes = _rsaKeysHelper.SignData(alias, challengeBytes);

            // Step 3: Exchange for new v4 CredentialIdentity and binary format
            var tokenCredentials = new TokenCredentialsDTO
            {
                RecipientId = v3Account.SwVaultId,
                TokenChallenge = challenge,
                Signature = Convert.ToBase64String(signatureBytes)
            };

            var recognizedResponse = await _webApiClient.Hes3MigrationExchangeAsync(url, tokenCredentials);

            if (string.IsNullOrEmpty(recognizedResponse))
                throw new LocalizationException("Exception.Server");

            // Step 4: Process Authentication v4 to create the FIDO2 credential
            var registrationOperation = _genericOperationsFactory.CreateSSORegistrationModel(url, recognizedResponse, false);
            var registrationResult = await registrationOperation.OperationTask();
            if (!registrationResult.Success)
                return registrationResult;

            var credentialId = registrationResult.ResultData as String;
            if (string.IsNullOrEmpty(credentialId))
            {
                throw new LocalizationException("Toast.Error.CredentialNotFound");
            }

            // Load the newly created v4 credential
            var newCredential = await _fido2CredentialsService.GetFido2Credential(credentialId);
            if (newCredential is null)
                throw new LocalizationException("Toast.Error.CredentialNotFound");

            _log.LogInformation($"New v4 credential created for PC unlock: {newCredential.RpId}, {newCredential.DisplayName}");

            // Step 5: Update the workstation credential with new v4 SSO account ID
            credential.V4SSOAccountId = newCredential.Id;

            // Step 6: Proceed with PC unlock using the new v4 credential
            var unlockOperation = _genericOperationsFactory.CreatePCUnlockModel(pcUnlockParams);
            var unlockResult = await unlockOperation.OperationTask();
            
            if (unlockResult.Success)
            {
                // Mark v3 account as migrated
                await _valvavanSSOAccountService.MarkAsMigratedToV4Async(v3Account.Id);

                // Link v3 account to the new v4 credential
                await _workstationAccountsService.AddV4LinkToWorkstationCredentialsAsync(v3Account.Id, newCredential.Id);

                // Notify that the account was migrated
                string serviceCompany = new System.Uri(url).Host;
                await _notificationService.CreateAsync("Notification.SsoAccountMigratedToV4", newCredential.DisplayName, serviceCompany);
            }

            _log.LogInformation($"SSO v3→v4 migration for PC unlock completed: {unlockResult.Success}");
            
            return unlockResult;

        }, OnPcUnlockError);

        return result;
    }

    void OnError(Exception ex)
    {
        _log.LogError(ex, $"Exception during SSO v3→v4 migration");
        _diagnosticService.TrackError(ex);
        _diagnosticService.TrackEvent("FailedSSOSignIn");
    }

    void OnPcUnlockError(Exception ex)
    {
        _log.LogError(ex, $"Exception during SSO v3→v4 migration for PC unlock");
        _diagnosticService.TrackError(ex);
    }

    Task OnSuccess(bool returnToBrowser)
    {
        return _endingRouter.EndAsync(returnToBrowser);
    }

    async Task OnPcUnlockSuccess(PCUnlockParams pcUnlockParams)
    {
        // For shared credentials, assign the credential to the workstation after successful unlock
        if (pcUnlockParams.WsCredentials.IsSharedCredentials)
        {
            try
            {
                await _workstationAccountsService.AssignCredentialToWorkstation(
                    pcUnlockParams.UnlockingWorkstationId,
                    pcUnlockParams.UnlockingDesktopName,
                    pcUnlockParams.WsCredentials.Id);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"Error assigning shared credential to workstation after migration");
                // Don't fail the unlock if assignment fails
            }
        }

        // Navigate to Workstations page after successful PC unlock migration
        await _navigationService.NavigateToTab(TabPages.Workstations);
    }
}
