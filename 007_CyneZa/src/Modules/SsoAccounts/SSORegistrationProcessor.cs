/*
 * Registers this device as a FIDO2 SSO account on a server and switches the app's root page once
 * that succeeds. GetModel builds the confirmation-page model, records whether this is the first
 * registration, and hands over Start, OnSuccess and the host for display. Start fetches sign-up
 * options, builds an attestation, reuses or creates an RSA key pair, and sends the sign-up
 * request. It then saves or replaces the stored credential and starts the profile sync and server
 * tasks. The two fields carry state between calls: GetModel sets the first-registration flag that
 * Start reads, and Start records a new key id that OnError deletes on failure.
 */
using CyneZa.Communication;
using CyneZa.Infrastructure.Entities;
using CyneZa.Models;
using CyneZa.Models.Fido2;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using CyneZa.Communication.DTO;
using CyneZa.Localization;
using CyneZa.Modules.SsoAccounts.Services;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.AuthenticatorPages;
using Microsoft.Maui.Storage;
using CyneZa.Interfaces.Modules;
using CyneZa.Platforms.Android.Utils;
using CyneZa.Exceptions;
using CyneZa.Pages.PinPages;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts
{
    class SSORegistrationProcessor
    {
        private readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly ISignalRConnectionService _signalRConnectionService;
        private readonly IServerTasksExecutor _serverTasksExecutor;
        private readonly IUserProfileService _userProfileService;
        private readonly INavigationService _navigationService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly CyneZa.Communication.IWebApiClient _apiRequests;
        private readonly RSAKeysHelper _rsaKeysHelper;
        private readonly IDiagnosticService _diagnosticService;
        private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
        private readonly Microsoft.Extensions.Logging.ILogger _log;

        /// <summary>
        /// Set only when Start creates a new key pair in the current attempt, so OnError deletes
        /// keys that belong to a failed attempt and never the keys of an existing account.
        /// </summary>
        private string? _rsaKeysStoreKeyId;
        /// <summary>
        /// Written by GetModel and read by Start, so GetModel must run before Start for the flag to
        /// match the current registration.
        /// </summary>
        private bool _isVeryFirstRegistrationOperation;

        public SSORegistrationProcessor(Fido2AuthenticationHelper fido2AuthenticationHelper,
			IAuthenticatorFido2CredentialsService fido2CredentialsService,
			ISignalRConnectionService signalRConnectionService,
			IServerTasksExecutor serverTasksExecutor,
            IUserProfileService userProfileService,
            INavigationService navigationService,
            IPhoneInfoService phoneInfoService,
            CyneZa.Communication.IWebApiClient apiRequests,
            RSAKeysHelper rsaKeysHelper,
            EncryptionInitializationHelper encryptionInitializationHelper,
            IDiagnosticService diagnosticService,
            Microsoft.Extensions.Logging.ILogger log)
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
        /// new Uri(url).Host puts only the server's host name into the confirmation text, and a
        /// relative or malformed url makes the Uri constructor throw here, before any model is
        /// returned.
        /// </summary>
        public GenericOperationModel GetModel(string url, string requestId, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            _isVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;
            return new GenericOperationModel(
                LocalizedResources.Instance["Label.RegistrationConfirmationPage.Title"],
                string.Format(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Content"], new Uri(url).Host),
                () => { return Start(url, requestId); },
                OnSuccess,
                null,
                isVeryFirstRegistrationOperation,
                false,
                hideBackButton);
        }

        /// <summary>
        /// Chooses the new root page from the temporary PIN flag, which OnError clears on a failed
        /// attempt.
        /// </summary>
        private async Task OnSuccess()
        {
            bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            
            if (isTemporaryPinMode)
            {
                _log.LogInformation("Registration successful. Navigating to PIN setup page.");
                
                await _navigationService.SetRootPage<SetPinPage>();
            }
            else
            {
                await _navigationService.SetRootPage<AppShell>();
            }
        }

        private async Task<OperationResult> Start(string url, string requestId)
        {
            return await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
            {
                // Cleared at the start of every attempt so a key id left by an earlier run cannot
                // be deleted by this attempt's OnError.
                _rsaKeysStoreKeyId = null;

                // Initialize encryption with temporary PIN for the very first registration
                if (_isVeryFirstRegistrationOperation)
                {
                    bool encryptionInitialized = await _encryptionInitializationHelper.TryInitializeEncryptionWithTemporaryPinAsync();
                    if (!encryptionInitialized)
                    {
                        _log.LogError("Failed to initialize encryption with temporary PIN");
                        // Stops the attempt before any server call, so nothing is sent to the
                        // server and no keys are created when encryption could not be set up.
                        throw new Exception("Failed to initialize encryption for registration");
                    }
                }

                _log.LogInformation("Started SSO registration on server " + url);

                var options = await _apiRequests.GetSignUpOptionsRequest(url, requestId);
                var attestationResponse = _fido2AuthenticationHelper.GetAttestationResponse(options, url);

                // Get or create account ID
                var existingCredentials = await _fido2CredentialsService.GetFido2Credentials(x => x.DisplayName == attestationResponse.AuthenticatorFido2Credential.DisplayName &&
                        x.RpId == attestationResponse.AuthenticatorFido2Credential.RpId);
                var existingSsoAccount = existingCredentials.FirstOrDefault();
                // Reusing the existing Id keeps the key store id and the stored credential tied to
                // the same account when a user registers again.
                string accountId = existingSsoAccount?.Id ?? Guid.NewGuid().ToString();

                // The key store id is derived from the account id, so an existing account finds
                // its earlier key pair under the same name.
                var rsaKeysStoreKeyId = "HICEK_" + accountId;

                var model = _phoneInfoService.GetDeviceModel();
                var OS = _phoneInfoService.GetOsWithVersion();
                var clientAppVersion = VersionTracking.CurrentVersion;
                var attestationData = await GetAttestationData(requestId);
                
                // A key pair is created only for a new account, and for an existing one the pair
                // already stored under the derived id is reused.
                if (existingSsoAccount == null)
                {
                    _rsaKeysStoreKeyId = rsaKeysStoreKeyId;
                    _rsaKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);
                }
                // Runs for both branches, reading the public key from whichever pair is stored
                // under rsaKeysStoreKeyId.
                var encryptionKeyBase64 = _rsaKeysHelper.GetBase64PublicKey(rsaKeysStoreKeyId);

                var request = new CyneZaSignUpRequest()
                {
                    AttestationResponse = attestationResponse.AttestationRawResponse,
                    ClientAppVersion = clientAppVersion,
                    Model = model,
                    OS = OS,
                    AttestationData = attestationData,
                    EncryptionKey = encryptionKeyBase64
                };
                // A false result is not an error from the request itself, and it is turned into
                // the exception in the else branch below.
                var isSuccess = await _apiRequests.Fido2SignUpRequest(url, requestId, request);

                if (isSuccess)
                {
                    if (existingSsoAccount != null)
                    {
                        _log.LogInformation("Updating SSO account");
                        // Giving the new credential the old Id makes Save replace the stored
                        // record instead of adding a second one.
                        attestationResponse.AuthenticatorFido2Credential.Id = existingSsoAccount.Id;
                        // The live SignalR connection and cached auth token for the old credential
                        // are dropped before the replacement is saved, so neither outlives the old
                        // registration.
                        await _signalRConnectionService.StopSignalRConnection(existingSsoAccount.RpId, existingSsoAccount.Id);
                        CloudServerAuthTokenHelper.RemoveToken(existingSsoAccount.Id);
                        await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential);
                    }
                    else
                    {
                        await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential, accountId);
                    }

                    // Marks the app as registered only after the credential has been saved.
                    Preferences.Set(Defines.IS_REGISTERED, true);

                    _log.LogInformation("Successfully finished SSO registration");
                    _diagnosticService.TrackEvent("SuccessfulSSORegistration");
                    var logController = new MetroLog.Maui.LogController();
                    logController.IsShakeEnabled = false;

                    await _userProfileService.SyncProfileForCredentialAsync(accountId);
                    // Not awaited, so the success result returns without waiting for the server
                    // tasks to finish.
                    _ = _serverTasksExecutor.ExecuteServerTasksAsync(true, accountId);
                    
                    string successMessage = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
                    int timeout = 3000;

                    // A first registration adds the PIN setup notice to the message and extends
                    // the display time, for example from 3000 to 5000 ms.
                    if (_isVeryFirstRegistrationOperation)
                    {
                        successMessage += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"];
                        timeout = 5000; 
                    }

                    return new OperationResult(true, successMessage, timeout);
                }
                else
                {
                    // Thrown inside the lambda given to HandleCloudServerOperationErrors, with
                    // OnError passed as the error handler alongside it.
                    throw new LocalizationException("Exception.Server");
                }
            }, OnError);
        }

        /// <summary>
        /// Uses the request id as the challenge for both the integrity token and the keystore
        /// certificate chain, so both are bound to the same sign-up request.
        /// </summary>
        private async Task<string> GetAttestationData(string challenge)
        {
            var integrityToken = await ApplicationAttestation.GetIntegrityToken(challenge);
            var keystoreCerts = ApplicationAttestation.GetCertChainFromKeystore(challenge);
            // Each certificate's raw bytes are Base64-encoded in chain order, giving a string
            // array that fits in JSON.
            var certsBase64 = keystoreCerts.Select(cert => Convert.ToBase64String(cert.RawData)).ToArray();
            var androidAttestationData = new AndroidAttestationData
            {
                IntegrityToken = integrityToken,
                KeystoreCertificates = certsBase64
            };
            
            // The whole object is sent as one JSON string in the AttestationData field of the
            // sign-up request.
            return JsonSerializer.Serialize(androidAttestationData);
        }

        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to register SSO account");

            // Deletes the key pair only when this attempt created it, and the existing account's
            // keys are left in place.
            if (!string.IsNullOrEmpty(_rsaKeysStoreKeyId))
            {
                _rsaKeysHelper.DeleteKeys(_rsaKeysStoreKeyId);
            }
            
            bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            if (isTemporaryPinMode)
            {
                _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
                // Removing the flag ends temporary PIN mode after a failed registration.
                Preferences.Remove(Defines.IS_TEMPORARY_PIN_MODE);
            }

            _diagnosticService.TrackError(ex);
            _diagnosticService.TrackEvent("FailedSSORegistration");
        }
    }
}
