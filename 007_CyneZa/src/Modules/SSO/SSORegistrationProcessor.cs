using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Fido2NetLib;
using CyneZa.Auth;
using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages.PinPages;
#if IOS
using CyneZa.Platforms.iOS.Utils;
#endif
using CyneZa.Sessions;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.SSO;

/// <summary>
/// Registers this device with a single sign-on server. GetModel must run before Start, because
/// Start reads the first-registration flag that GetModel stores.
/// </summary>
class SSORegistrationProcessor
{
    readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
    readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    readonly ISignalRConnectionService _signalRConnectionService;
    readonly IServerTasksExecutor _serverTasksExecutor;
    readonly IUserProfileService _userProfileService;
    readonly INavigationService _navigationService;
    readonly IPhoneInfoService _phoneInfoService;
    readonly IWebApiClient _apiRequests;
    readonly RSAKeysHelper _rsaKeysHelper;
    readonly IDiagnosticService _diagnosticService;
    readonly IEncryptionService _encryptionService;
    readonly AuthTokenRegistry _authTokenRegistry;
    readonly DataSessions _dataSessions;
    readonly CredentialGate _credentialGate;
    readonly ILogger _log;

    string _createdKeyAccountId;
    string _rsaKeysStoreKeyId;
    bool _isVeryFirstRegistrationOperation;

    public SSORegistrationProcessor(Fido2AuthenticationHelper fido2AuthenticationHelper,
                                    IAuthenticatorFido2CredentialsService fido2CredentialsService,
                                    ISignalRConnectionService signalRConnectionService,
                                    IServerTasksExecutor serverTasksExecutor,
                                    IUserProfileService userProfileService,
                                    INavigationService navigationService,
                                    IPhoneInfoService phoneInfoService,
                                    IWebApiClient apiRequests,
                                    RSAKeysHelper rsaKeysHelper,
                                    IEncryptionService encryptionService,
                                    IDiagnosticService diagnosticService,
                                    AuthTokenRegistry authTokenRegistry,
                                    DataSessions dataSessions,
                                    CredentialGate credentialGate,
                                    ILogger log)
    {
        _authTokenRegistry = authTokenRegistry;
        _dataSessions = dataSessions;
        _credentialGate = credentialGate;
        _fido2AuthenticationHelper = fido2AuthenticationHelper;
        _fido2CredentialsService = fido2CredentialsService;
        _signalRConnectionService = signalRConnectionService;
        _serverTasksExecutor = serverTasksExecutor;
        _userProfileService = userProfileService;
        _navigationService = navigationService;
        _phoneInfoService = phoneInfoService;
        _apiRequests = apiRequests;
        _rsaKeysHelper = rsaKeysHelper;
        _encryptionService = encryptionService;
        _diagnosticService = diagnosticService;
        _log = log;
    }

    /// <summary>
    /// Only the host of the url is shown to the user. The url must be absolute, or new Uri throws
    /// before any model is built.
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

    async Task OnSuccess()
    {
        // A sign-up made while a temporary PIN is in use leads to the PIN setup page instead of
        // the main shell.
        var isTemporaryPinMode = AppSettings.Get(Defines.IS_TEMPORARY_PIN_MODE, false);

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

    Task<OperationResult> Start(string url, string requestId)
    {
        return ErrorsHandler.HandleCloudServerOperationErrors(async () =>
        {
            using var dataFlow = _dataSessions.BeginFlow();

            // This is cleared on each attempt, so OnError never deletes a key that an earlier run
            // created and kept.
            _createdKeyAccountId = null;

            if (_isVeryFirstRegistrationOperation)
            {
                // On the very first registration, the encryption service must be ready before any
                // server call. Otherwise the attempt stops here.
                var isReady = await _encryptionService.PrepareForRegistrationAsync();
                if (!isReady)
                {
                    _log.LogError("Failed to hold the master key for the registration");
                    throw new Exception("Failed to initialize encryption for registration");
                }
            }

            _log.LogInformation("Started SSO registration on server " + url);

            var createOptions = await _apiRequests.GetSignUpOptionsRequest(url, requestId);

            _log.LogInformation("Creating createOptions: " + createOptions.Rp.Id + ", " + createOptions.User.DisplayName);

            var attestationResponse = _fido2AuthenticationHelper.GetAttestationResponse(createOptions, url);

            // An existing account is matched on DisplayName and RpId. If several match, the first
            // one wins and the others are left as they are.
            var credentials = await _fido2CredentialsService.GetFido2Credentials(x =>
                x.DisplayName == attestationResponse.AuthenticatorFido2Credential.DisplayName &&
                x.RpId == attestationResponse.AuthenticatorFido2Credential.RpId);

            var existingCredential = credentials.FirstOrDefault();
            var accountId = existingCredential?.Id ?? Guid.NewGuid().ToString();

            _rsaKeysStoreKeyId = RSAKeysHelper.GetServerEncryptionKeyId(accountId);

            var deviceModel = _phoneInfoService.GetDeviceModel();
            var osVersion = _phoneInfoService.GetOsWithVersion();
            var appVersion = VersionTracking.CurrentVersion;

            // The request id is the challenge for app attestation. This runs before any key is
            // made, so a failure here leaves nothing to clean up.
            var authChallenge = await GetAttestationData(requestId);
            // A re-registration reuses the key already stored for that account. Only a new account
            // gets a fresh key pair.
            if (existingCredential == null)
            {
                // Save this so we can reverse the generated key later in case of error
                _createdKeyAccountId = accountId;

                _rsaKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);
            }
            var base64Key = _rsaKeysHelper.GetBase64PublicKey(_rsaKeysStoreKeyId);

            var signUpRequest = new CyneZaSignUpRequest()
            {
                AttestationResponse = attestationResponse.AttestationRawResponse,
                ClientAppVersion = appVersion,
                Model = deviceModel,
                OS = osVersion,
                AttestationData = authChallenge,
                EncryptionKey = base64Key
            };

            var success = await _apiRequests.Fido2SignUpRequest(url, requestId, signUpRequest);

            if (success)
            {
                try
                {
                    // All credential changes for this account happen inside the gate, and the
                    // registered flag is set only after the save.
                    await _credentialGate.ChangeAsync(accountId, async () =>
                    {
                        if (existingCredential != null)
                        {
                            // Re-registration
                            _log.LogInformation("Updating SSO account");
                            // The saved account's Id is kept, so the new credential replaces the
                            // old one instead of adding a second account.
                            attestationResponse.AuthenticatorFido2Credential.Id = existingCredential.Id;
                            // The live connection for the old credential is stopped before it is
                            // overwritten. Its cached token is dropped once the new one is saved.
                            await _signalRConnectionService.StopSignalRConnection(existingCredential.RpId, existingCredential.Id);
                            await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential);
                            _authTokenRegistry.Forget(existingCredential.Id);
                        }
                        else
                        {
                            await _fido2CredentialsService.Save(attestationResponse.AuthenticatorFido2Credential, accountId);
                        }

                        AppSettings.Set(Defines.IS_REGISTERED, true);
                    });
                }
                catch (DataSessionEndedException) when (existingCredential == null)
                {
                    _log.LogInformation("SSO registration of account {AccountId} stopped by a wipe", accountId);
                    _rsaKeysHelper.DeleteServerEncryptionKey(accountId);
                    throw;
                }

                // From here the key belongs to a saved account, so OnError must not delete it.
                _createdKeyAccountId = null;

                _log.LogInformation("Successfully finished SSO registration");
                _diagnosticService.TrackEvent("SuccessfulSSORegistration");

                var logController = new MetroLog.Maui.LogController
                {
                    IsShakeEnabled = false
                };

                await _userProfileService.SyncProfileForCredentialAsync(accountId);
                _serverTasksExecutor.ExecuteServerTasksForSingleAccountAsync(true, accountId);
                var message = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
                // These are display times in milliseconds. The first registration gets 5000
                // instead of 3000, because the message also includes the PIN hint.
                int duration = 3000;

                if (_isVeryFirstRegistrationOperation)
                {
                    message += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"];
                    duration = 5000;
                }

                return new OperationResult(true, message, duration, "", null, accountId);
            }
            else
            {
                throw new LocalizationException("Exception.Server");
            }

        }, OnError);
    }

    async Task<string> GetAttestationData(string challenge)
    {
#if IOS
        var attestationDataBytes = await ApplicationAttestation.GetAttestationData(challenge, _log);
#else
        // No App Attest service off the phone: the same as a device that does not support it.
        byte[] attestationDataBytes = null;
#endif
        var data = new AppleAttestationData { AttestationObject = attestationDataBytes };
        var serializedData = JsonSerializer.Serialize(data);
        return serializedData;
    }

    void OnError(Exception ex)
    {
        _log.LogError(ex, "Exception when trying to register SSO account");

        // If there was an error during key generation or registration,
        // delete the key (if it exists)
        if (!string.IsNullOrEmpty(_createdKeyAccountId))
        {
            // This deletes only a key made in this attempt, never one that belongs to an account
            // that already existed.
            _rsaKeysHelper.DeleteServerEncryptionKey(_createdKeyAccountId);
        }

        // If this was the first registration in temporary PIN mode,
        // we need to clean up the encryption state
        var isTemporaryPinMode = AppSettings.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
        // The temporary PIN flag is removed. While the first PIN is still owed, the next attempt's
        // PrepareForRegistrationAsync sets it again, so a later success still leads to PIN setup.
        if (isTemporaryPinMode)
        {
            _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
            AppSettings.Remove(Defines.IS_TEMPORARY_PIN_MODE);
        }

        _diagnosticService.TrackError(ex);
        _diagnosticService.TrackEvent("FailedSSORegistration");
    }
}
