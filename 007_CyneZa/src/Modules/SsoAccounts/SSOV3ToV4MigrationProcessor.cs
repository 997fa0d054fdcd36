/*
 * Migrates a v3 SSO account to a v4 passwordless account on a server, packaged as a generic
 * operation whose task runs the migration and which also carries OnSuccess, the callback that
 * resets the root page. The run signs a server challenge with a locally held RSA key to prove
 * possession of the v3 account and exchanges the signature for a v4 registration URL. It then runs
 * a registration operation, finds the FIDO2 credential that registration added, and runs an
 * authorization operation with it. Only after authorization succeeds is the v3 account marked
 * migrated, its workstation accounts relinked, and a notification created.
 */
using Fido2NetLib;
using Valvavan.SDK.Communication.HES.DTO;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.SsoAccounts.Models;
using CyneZa.Modules.SsoAccounts.Services;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts
{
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
            ILogger log)
        {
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

        public GenericOperationModel GetModel(AssertionOptions assertionOptions, string url, string originalRequestId, ValvavanSSOAccountModel v3Account)
        {
            return new GenericOperationModel(
                v3Account.UserName,
                string.Format(LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"], new Uri(url).Host),
                () => Start(assertionOptions, url, originalRequestId, v3Account),
                OnSuccess);
        }

        async Task<CyneZa.Models.OperationResult> Start(AssertionOptions assertionOptions, string url, string originalRequestId, ValvavanSSOAccountModel v3Account)
        {
            // Exceptions thrown inside this block are routed through the shared cloud-server error
            // handler, with OnError supplied for logging and diagnostics.
            var result = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
            {
                _log.LogInformation($"Started SSO v3→v4 migration on server {url} for v3 account {v3Account.UserName}");

                # region prove possession of the v3 account (reuse HES3 migration flow)
                // The challenge must be Base64 text, since it is decoded before signing; other
                // text makes Convert.FromBase64String throw a FormatException.
                string challenge = await _webApiClient.GetHes3MigrationChallengeAsync(url);

                string accountName = $"Valvavan_{v3Account.Id}";
                // The challenge arrives as Base64 and is signed as raw bytes with the key stored
                // under "Valvavan_" plus the v3 account id; the server gets the challenge back
                // unchanged beside the Base64 signature.
                var signature = _rsaKeysHelper.SignData(accountName, Convert.FromBase64String(challenge));

                var tokenCredentials = new TokenCredentialsDTO()
                {
                    RecipientId = v3Account.SwVaultId,
                    TokenChallenge = challenge,
                    Signature = Convert.ToBase64String(signature)
                };

                // A null or empty v4 URL aborts with the "Exception.Server" message before
                // anything local is registered or changed.
                string v4QrCodeUrl = await _webApiClient.Hes3MigrationExchangeAsync(url, tokenCredentials);
                if (string.IsNullOrEmpty(v4QrCodeUrl))
                    throw new LocalizationException("Exception.Server");
                # endregion

                # region register and authorize the v4 account
                // Credential ids for this RpId are captured before registration so the credential
                // it adds can be told apart from older ones afterwards.
                var existingCredentialIds = (await _fido2CredentialsService.GetFido2Credentials(c => c.RpId == assertionOptions.RpId)).Select(c => c.CredentialId).ToList();
                var sreModel = _genericOperationsFactory.CreateSSORegistrationModel(url, v4QrCodeUrl, hideOverlay: false, showBackButton: false);
                // A failed registration result is returned unchanged, leaving the v3 account
                // untouched.
                var sreResult = await sreModel.OperationTask();
                if (!sreResult.Success)
                    return sreResult;

                // Takes the stored credential matching the assertion's RpId that did not exist before
                // the registration above. This relies on the registration having stored one; with none, it throws.
                var newCredential = (await _fido2CredentialsService.GetFido2Credentials(c => c.RpId == assertionOptions.RpId)).FirstOrDefault(c => !existingCredentialIds.Contains(c.CredentialId))
                    ?? throw new LocalizationException("Toast.Error.CredentialNotFound");
                // Authorization answers the original request id with the new credential, so the
                // pending sign-in completes as the v4 account.
                var authModel = _genericOperationsFactory.CreateSSOAuthorizationModel(assertionOptions, newCredential, url, originalRequestId);
                var authResult = await authModel.OperationTask();
                # endregion

                // If authorization fails, its result is still returned, but the v3 account is
                // neither marked nor relinked.
                if (authResult.Success)
                {
                    # region link the v3 account to the v4 one
                    await _valvavanSSOAccountService.MarkAsMigratedToV4Async(v3Account.Id);
                    // Workstation accounts tied to the v3 id are pointed at the new credential's
                    // Id.
                    await _workstationAccountsService.RelinkToV4AccountAsync(v3Account.Id, newCredential.Id);
                    var host = new Uri(url).Host;
                    await _notificationService.CreateAsync("Notification.SsoAccountMigratedToV4", newCredential.DisplayName, host);
                    # endregion

                    _log.LogInformation("Successfully finished SSO v3→v4 migration");
                    // A completed migration is counted under the same event name as an ordinary
                    // successful SSO sign-in.
                    _diagnosticService.TrackEvent("SuccessfulSSOSignIn");
                }

                return authResult;
            }, OnError);
            return result;
        }

        /// <summary>
        /// Logs the exception, sends it to diagnostics, and records a FailedSSOSignIn event to
        /// mirror the success event.
        /// </summary>
        void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception during SSO v3→v4 migration");
            _diagnosticService.TrackError(ex);
            _diagnosticService.TrackEvent("FailedSSOSignIn");
        }

        /// <summary>
        /// Sets AppShell as the new root page.
        /// </summary>
        async Task OnSuccess() => await _navigationService.SetRootPage<AppShell>();
    }
}
