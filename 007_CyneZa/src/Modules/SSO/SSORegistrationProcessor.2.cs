/*
 * Registers this device as an SSO authenticator with a server and prepares the confirmation model
 * for that work. GetModel stores whether this is the very first registration and wraps Start and
 * OnSuccess. Start may initialize encryption with a temporary PIN, then fetches creation options
 * and builds an attestation. It reuses a stored credential with the same display name and RP id,
 * or makes a new account id and RSA key pair. It then posts a sign-up request carrying the
 * attestation data and the public key. On success it saves the credential, marks the app
 * registered, syncs the profile and starts server tasks. OnError removes keys made by the failed
 * attempt and clears temporary-PIN mode; OnSuccess uses that mode to choose the next root page.
 */
using Fido2NetLib;
using Valvavan.BLE.Common.Exceptions;
using CyneZa.Communication.DTO;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Entities;
using CyneZa.Initialization;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.PinPages;
using CyneZa.Platforms.iOS.Utils;
using CyneZa.Utils;
using CyneZa.Utils.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace CyneZa.Modules.SSO
{
    internal class SSORegistrationProcessor
    {
        private readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IUserProfileService _userProfileService;
        private readonly INavigationService _navigationService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly Communication.IWebApiClient _apiRequests;
        private readonly RSAKeysHelper _rsaKeysHelper;
        private readonly IDiagnosticService _diagnosticService;
        private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
        private readonly ILogger _log;

        /// <summary>
        /// Holds "HICEK_" plus the account id. Start sets it, and OnError reads it to delete the
        /// matching key pair.
        /// </summary>
        private string _rsaKeysStoreKeyId;
        /// <summary>
        /// GetModel sets this and Start reads it, so GetModel must run before the model's start
        /// delegate is invoked.
        /// </summary>
        private bool _isVeryFirstRegistrationOperation; // Flag to explicitly track first registration
        /// <summary>
        /// Start resets this before any step can fail. As a result, a re-registration of an
        /// existing account never deletes that account's keys.
        /// </summary>
        private bool _rsaKeysCreated; // True when the key pair was created by the current attempt

        public SSORegistrationProcessor(
            Fido2AuthenticationHelper fido2AuthenticationHelper, 
            IAuthenticatorFido2CredentialsService fido2CredentialsService, 
            ISignalRConnectionService signalRConnectionService, 
            IServerTasksExecutor serverTasksExecutor,
            IUserProfileService userProfileService,
            INavigationService navigationService, 
            IPhoneInfoService phoneInfoService, 
            Communication.IWebApiClient apiRequests, 
            RSAKeysHelper rsaKeysHelper,
            EncryptionInitializationHelper encryptionInitializationHelper,
            IDiagnosticService diagnosticService,
            ILogger log)
        {
            _fido2AuthenticationHelper = fido2AuthenticationHelper;
            _fido2CredentialsService = fido2CredentialsService;
            _signalRConnectionService = signalRConnectionService;
            _serverTasksExecutor = serverTasksExecutor;
            _userProfileService = userProfileService;
            _navigationService = navigationService;
            _phoneInfoService = phoneInfoService;
            _apiRequests = apiRequests;
            _rsaKeysHelper = rsaKeysHelper;
            _encryptionInitializationHelper = encryptionInitializationHelper;
            _diagnosticService = diagnosticService;
            _log = log;
        }

        /// <summary>
        /// The first-registration flag is also passed into the model. hideBackButton is forwarded
        /// unchanged, and the content shows only the URL's host.
        /// </summary>
        public GenericOperationModel GetModel(string url, string requestId, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            // Store the explicit flag for use in Start method
            _isVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;

            return new GenericOperationModel(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Title"],
                                    string.Format(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Content"], new Uri(url).Host),
                                    () => Start(url, requestId),
                                    async () => 
                                    { 
                                        await OnSuccess(); 
                                    },
                                    null,
                                    isVeryFirstRegistrationOperation,
                                    false,
                                    hideBackButton);
        }

        /// <summary>
        /// OnError removes the temporary-PIN preference, so only a registration still in
        /// temporary-PIN mode leads to SetPinPage. Every other success replaces the root with
        /// AppShell.
        /// </summary>
        private async Task OnSuccess()
        {
            // Check if this was a temporary PIN registration
            bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            
            if (isTemporaryPinMode)
            {
                // Navigate to permanent PIN setup instead of main app
                _log.LogInformation("Registration successful. Navigating to PIN setup page.");
                await _navigationService.SetRootPage<SetPinPage>();
            }
            else
            {
                // Normal flow - go to main app
                await _navigationService.SetRootPage<AppShell>();
            }
        }

        private Task<OperationResult> Start(string url, string requestId)
        {
            return ErrorsHandler.HandleCloudServerOperationErrors(
                 async () =>
                 {
                     // This reset happens first, so a failure before key creation, such as an
                     // encryption or network error, leaves existing keys alone.
                     _rsaKeysCreated = false;
                     if (_isVeryFirstRegistrationOperation)
                     {
                         // Encryption is initialized only on the very first registration. A
                         // failure throws, which sends control to OnError.
                         bool encryptionInitialized = await _encryptionInitializationHelper.TryInitializeEncryptionWithTemporaryPinAsync();
                         if (!encryptionInitialized)
                         {
                             _log.LogError("Failed to initialize encryption with temporary PIN");
                             throw new Exception("Failed to initialize encryption for registration");
                         }
                     }

                     _log.LogInformation("Started SSO registration on server " + url);

                     // The server supplies the creation options for this requestId. The
                     // attestation built from them carries the credential's display name and RP
                     // id.
                     CredentialCreateOptions createOptions = await _apiRequests.GetSignUpOptionsRequest(url, requestId);

                     _log.LogInformation("Creating createOptions: " + createOptions.Rp.Id + ", " + createOptions.User.DisplayName);
                     var attestationResponse = _fido2AuthenticationHelper.GetAttestationResponse(createOptions, url);

                     // A stored credential with both the same display name and the same RP id
                     // counts as the same account. It is re-registered rather than duplicated.
                     var ssoAccounts = await _fido2CredentialsService.GetFido2Credentials(x => x.DisplayName == attestationResponse.AuthenticatorFido2Credential.DisplayName && x.RpId == attestationResponse.AuthenticatorFido2Credential.RpId);

                     var ssoAccount = ssoAccounts.FirstOrDefault();
                     // With no match a fresh GUID is used, so for example account "3f2a…" gets the
                     // key store id "HICEK_3f2a…".
                     var accountId = ssoAccount?.Id ?? Guid.NewGuid().ToString();

                     _rsaKeysStoreKeyId = "HICEK_" + accountId;

                     string model = _phoneInfoService.GetDeviceModel();
                     string OS = _phoneInfoService.GetOsWithVersion();
                     string clientAppVersion = VersionTracking.CurrentVersion;
                     // The requestId serves as the attestation challenge.
                     string attestationData = await GetAttestationData(requestId);

                     // Only a new account gets a key pair. A reused account keeps its existing
                     // pair, so the server receives the same public key as before.
                     if (ssoAccount == null)
                     {
                         // Create new RSA key pair for new account
                         _rsaKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);
                         _rsaKeysCreated = true;
                     }

                     // This must come after the optional key creation, because a new account has
                     // no key pair until then.
                     string encryptionKey = _rsaKeysHelper.GetBase64PublicKey(_rsaKeysStoreKeyId);

                     CyneZaSignUpRequest valvavanSignUpRequest = new CyneZaSignUpRequest
                     {
                         AttestationResponse = attestationResponse.AttestationRawResponse,
                         ClientAppVersion = clientAppVersion,
                         Model = model,
                         OS = OS,
                         AttestationData = attestationData,
                         EncryptionKey = encryptionKey
                     };

                     bool success = await _apiRequests.Fido2SignUpRequest(url, requestId, valvavanSignUpRequest);

                     if (success)
                     {
                         // Update or save account as needed
                         if (ssoAccount != null)
                         {
                             _log.LogInformation("Updating SSO account");
                             // The new credential takes the stored Id, so the saved record keeps
                             // the account's identity. That account's SignalR connection is
                             // stopped and its cached auth token removed before the save.
                             attestationResponse.AuthenticatorFido2Credential.Id = ssoAccount.Id;
                             await _signalRConnectionService.StopSignalRConnection(ssoAccount.RpId, ssoAccount.Id);
                             Utils.CloudServerAuthTokenHelper.RemoveToken(ssoAccount.Id);

                             await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential);
                         }
                         else
                         {
                             // New account - now persist the credential
                             await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential, accountId);
                         }

                         // The registered flag is set only after the server has accepted the
                         // request and the credential has been saved.
                         Preferences.Set(Defines.IS_REGISTERED, true);
                         _log.LogInformation("Successfully finished SSO registration");
                         _diagnosticService.TrackEvent("SuccessfulSSORegistration", null);

                         var logController = new MetroLog.Maui.LogController { IsShakeEnabled = false };

                         await _userProfileService.SyncProfileForCredentialAsync(accountId);

                         // The result does not await this call, so registration does not wait for
                         // the server tasks to finish.
                         _serverTasksExecutor.ExecuteServerTasksForSingleAccountAsync(true, accountId);

                         string successMessage = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
                         int toastDuration = 3000;
                         
                         // A first registration appends the PIN-setup toast text to the message
                         // and raises the duration from 3000 to 5000.
                         if (_isVeryFirstRegistrationOperation)
                         {
                             successMessage += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"];
                             toastDuration = 5000;
                         }

                         // The account id is passed in the last argument, for both new and reused
                         // accounts.
                         return new OperationResult(true, successMessage, toastDuration, "", null, accountId);
                     }
                     else
                         throw new LocalizationException("Exception.Server");
                 },
                 (ex) => OnError(ex));
        }

        /// <summary>
        /// Gets the platform attestation for the challenge, wraps it as AttestationObject in an
        /// AppleAttestationData, and returns that serialized as JSON. The result fills
        /// AttestationData in the sign-up request.
        /// </summary>
        private async Task<string> GetAttestationData(string challenge)
        {
            var nonce = await ApplicationAttestation.GetAttestationData(challenge);

            var appleAttestationData = new AppleAttestationData
            {
                AttestationObject = nonce
            };

            return JsonSerializer.Serialize(appleAttestationData);
        }

        /// <summary>
        /// Keys are deleted only if this attempt created them and a key id was set. For example, a
        /// failed re-registration of an existing account leaves its keys in place. Temporary-PIN
        /// mode is cleared whether or not this was a first registration.
        /// </summary>
        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to register SSO account");

            // Clean up any keys created during the failed registration attempt
            if (_rsaKeysCreated && !string.IsNullOrEmpty(_rsaKeysStoreKeyId))
            {
                _rsaKeysHelper.DeleteKeys(_rsaKeysStoreKeyId);
            }
            
            // Clean up temporary PIN state if this was a failed first registration
            bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            if (isTemporaryPinMode)
            {
                _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
                Preferences.Remove(Defines.IS_TEMPORARY_PIN_MODE);
            }

            _diagnosticService.TrackError(ex, null);
            _diagnosticService.TrackEvent("FailedSSORegistration", null);
        }
    }
}
