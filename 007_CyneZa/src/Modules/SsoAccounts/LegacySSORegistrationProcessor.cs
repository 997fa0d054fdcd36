/*
 * Registers this device as a software vault for a legacy SSO account on a HES server, then saves
 * the account locally. GetModel records whether this is the very first registration and wraps
 * Start and OnSuccess into an operation model. Start runs through ErrorsHandler with OnError as
 * its error callback. It can first set up encryption with a temporary PIN, then picks the account
 * id and RSA key store id, sends a TOTP-checked register request, and creates or replaces the
 * local account record. OnError relies on the key id and flag Start leaves in fields, and GetModel
 * must run before Start because Start reads the flag GetModel sets.
 */
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Modules.SsoAccounts.Models;
using CyneZa.Modules.SsoAccounts.Services;
using CyneZa.Pages.PinPages;
using CyneZa.Services;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using OtpNet;
using System;
using System.Linq;
using System.Threading.Tasks;
using CyneZa.Communication;
using CyneZa.Localization;

namespace CyneZa.Modules.SsoAccounts
{
    /// <summary>
    /// State for each attempt lives in fields, so a second Start running at the same time would
    /// overwrite the key id and flag that OnError depends on.
    /// </summary>
    internal class LegacySSORegistrationProcessor
    {
        readonly INavigationService _navigationService;

        readonly IPhoneInfoService _phoneInfoService;
        readonly IHesConnectionsManager _hesConnectionsManager;
        readonly IWebApiClient _apiRequests;
        readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        readonly IDiagnosticService _diagnosticService;
        readonly RSAKeysHelper _RSAKeysHelper;
        readonly EncryptionInitializationHelper _encryptionInitializationHelper;
        readonly ILogger _log;

        /// <summary>
        /// Empty until Start picks an account id; OnError deletes keys only when this is set
        /// and the pair was created by the current attempt.
        /// </summary>
        string _rsaKeysStoreKeyId;
        /// <summary>
        /// True only when the current attempt created the key pair, which happens when no matching
        /// local account was found. Because of this, a failure never deletes the key pair of an
        /// existing account.
        /// </summary>
        bool _rsaKeysCreatedForAttempt;
        /// <summary>
        /// Set by GetModel and read by Start. It decides whether encryption is first set up with a
        /// temporary PIN and whether the success message adds the PIN setup hint.
        /// </summary>
        bool _isVeryFirstRegistrationOperation;

        public LegacySSORegistrationProcessor(INavigationService navigationService,
                                               IPhoneInfoService phoneInfoService,
                                               IHesConnectionsManager hesConnectionsManager,
                                               IWebApiClient apiRequests,
                                               IValvavanSSOAccountService valvavanSSOAccountService,
                                               IDiagnosticService diagnosticService,
                                               RSAKeysHelper rSAKeysHelper,
                                               EncryptionInitializationHelper encryptionInitializationHelper,
                                               ILogger log)
        {
            _navigationService = navigationService;
            _phoneInfoService = phoneInfoService;
            _hesConnectionsManager = hesConnectionsManager;
            _apiRequests = apiRequests;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _diagnosticService = diagnosticService;
            _RSAKeysHelper = rSAKeysHelper;
            _encryptionInitializationHelper = encryptionInitializationHelper;
            _log = log;
        }

        /// <summary>
        /// The confirmation text shows only the host part of the server URL, so a URL with a
        /// scheme, port and path shows just its host name. new Uri throws UriFormatException for a
        /// malformed URL, which surfaces here before the operation starts.
        /// </summary>
        public GenericOperationModel GetModel(LegacySSORegistrationParams registrationParams, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            _isVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;

            return new GenericOperationModel(
                registrationParams.UserName,
                string.Format(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Content"], new Uri(registrationParams.ServerUrl).Host),
                () => Start(registrationParams),
                OnSuccess,
                null,
                isVeryFirstRegistrationOperation,
                false,
                hideBackButton);
        }

        /// <summary>
        /// If the temporary PIN mode preference is set, the user is sent to the PIN setup page;
        /// otherwise the app shell becomes the root page. The preference counts as false when it
        /// was never stored.
        /// </summary>
        private async Task OnSuccess()
        {
            bool isTemporaryMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);

            if (isTemporaryMode)
            {
                _log.LogInformation("Registration successful. Navigating to PIN setup page.");
                await _navigationService.SetRootPage<SetPinPage>();
            }
            else
            {
                await _navigationService.SetRootPage<AppShell>();
            }
        }

        async Task<OperationResult> Start(LegacySSORegistrationParams registrationParams)
        {
            var result = await ErrorsHandler.HandleHesServerOperationErrors(
                    async () =>
                    {
                        // Only the very first registration sets up encryption with a temporary
                        // PIN. A false result throws, which ends the attempt before any key or
                        // server work is done.
                        if (_isVeryFirstRegistrationOperation)
                        {
                            bool encryptionInitialized = await _encryptionInitializationHelper.TryInitializeEncryptionWithTemporaryPinAsync();
                            if (!encryptionInitialized)
                            {
                                _log.LogError("Failed to initialize encryption with temporary PIN");
                                throw new Exception("Failed to initialize encryption for registration");
                            }
                        }

                        _log.LogInformation($"Started SSO registration on server {registrationParams.ServerUrl}");
                        var allAccounts = await _valvavanSSOAccountService.GetAll();
                        // An account matches only when both the user name and the server URL are
                        // equal. A match reuses its id, so the local record and the key store id
                        // stay the same; with no match, a new GUID is used.
                        var account = allAccounts.FirstOrDefault(x => x.UserName == registrationParams.UserName && x.ServerUrl == registrationParams.ServerUrl);
                        string accountId = account == null ? Guid.NewGuid().ToString() : account.Id;

                        // The key store id comes from the account id, for example "Valvavan_"
                        // followed by a GUID, so an existing account keeps the same key id when it
                        // registers again.
                        _rsaKeysStoreKeyId = $"Valvavan_{accountId}";

                        // The verification code is the current TOTP computed from the Base32 OTP
                        // secret, using OtpNet's defaults of a 30-second step and 6 digits. It is
                        // therefore only valid close to the moment it is computed.
                        Totp totp = new Totp(Base32Encoding.ToBytes(registrationParams.OtpSecret));
                        string verificationCode = totp.ComputeTotp();

                        // A new account gets a pair created before the request because its public
                        // key is sent with it; an existing account keeps its pair. If anything
                        // after this throws, OnError deletes a pair created here.
                        _rsaKeysCreatedForAttempt = account == null;
                        if (_rsaKeysCreatedForAttempt)
                            _RSAKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);

                        // The public key is read after the optional creation step. A new account
                        // sends its new public key, and an existing account sends again the key
                        // already stored under its key id.
                        string deviceModel = _phoneInfoService.GetDeviceModel();
                        string osName = _phoneInfoService.GetOsWithVersion();
                        var rsaPublicKey = _RSAKeysHelper.GetBase64PublicKey(_rsaKeysStoreKeyId);

                        var svInfoDTO = new SoftwareVaultInfoDTO()
                        {
                            Id = registrationParams.SwVaultId,
                            Model = deviceModel,
                            OS = osName,
                            ClientAppVersion = VersionTracking.CurrentVersion,
                            RSAPublicKey = rsaPublicKey
                        };

                        var svRegisterDTO = new SoftwareVaultRegisterDTO()
                        {
                            SessionId = registrationParams.SessionId,
                            UserId = registrationParams.UserId,
                            VerificationCode = verificationCode,
                            SoftwareVaultInfo = svInfoDTO
                        };

                        // A false result leads to a localized server exception below, so no local
                        // account is written unless the server accepted the registration.
                        var isSuccess = await _apiRequests.RegisterSoftwareVaultRequest(registrationParams.ServerUrl, svRegisterDTO);

                        if (isSuccess)
                        {
                            //remove account if it exists already
                            account = allAccounts.FirstOrDefault(x => x.UserName == registrationParams.UserName && x.ServerUrl == registrationParams.ServerUrl);
                            if (account != null)
                            {
                                _log.LogInformation($"Updating legacy SSO account");
                                // The existing record is replaced by deleting it and creating it
                                // again under the same id with the new vault and user values. Then
                                // the connection registered for its server URL and id is removed.
                                await _valvavanSSOAccountService.Delete(accountId);
                                await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters()
                                {
                                    Id = accountId,
                                    ServerUrl = registrationParams.ServerUrl,
                                    SwVaultId = registrationParams.SwVaultId,
                                    UserId = registrationParams.UserId,
                                    UserName = registrationParams.UserName
                                });
                                await _hesConnectionsManager.RemoveConnection(account.ServerUrl, account.Id);
                            }
                            else
                            {
                                // create a new account
                                await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters()
                                {
                                    Id = accountId,
                                    ServerUrl = registrationParams.ServerUrl,
                                    SwVaultId = registrationParams.SwVaultId,
                                    UserId = registrationParams.UserId,
                                    UserName = registrationParams.UserName
                                });
                            }
                            // Phone info is cached separately for each server, under a key made of
                            // the cache prefix, an underscore and the server URL.
                            var phoneInfoDictionaryKey = $"{Defines.PHONE_INFO_CACHE}_{registrationParams.ServerUrl}";
                            _phoneInfoService.CachePhoneInfo(new PhoneInfo
                            {
                                CurrentAppVersion = VersionTracking.CurrentVersion,
                                OsVersion = _phoneInfoService.GetOsWithVersion(),
                                Model = _phoneInfoService.GetDeviceModel(),
                            },
                            phoneInfoDictionaryKey);

                            _diagnosticService.TrackEvent("SuccessfulSSORegistration");
                        }
                        else
                        {
                            throw new LocalizationException("Exception.Server");
                        }

                        // This line is reached only on success, because the false branch throws.
                        // The registered flag is set before the result is returned.
                        Preferences.Set(Defines.IS_REGISTERED, true);
                        _log.LogInformation("Successfully finished SSO registration");

                        string message = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"] as string;
                        // The message duration is 3000, raised to 5000 on the first registration,
                        // when the PIN setup hint is added to the message.
                        int duration = 3000;

                        // If this is the first registration, append message about PIN setup
                        if (_isVeryFirstRegistrationOperation)
                        {
                            message += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"] as string;
                            duration = 5000;
                        }

                        // Create operation result without automatic navigation
                        return new OperationResult(
                            isSuccess: true,
                            message: message,
                            duration: duration,
                            key: "",
                            nextPageVM: null
                        );
                    }, OnError);

            return result;
        }

        /// <summary>
        /// Given to ErrorsHandler as the error callback for Start's operation. It undoes what the
        /// failed attempt left behind and records the failure with the diagnostic service.
        /// </summary>
        void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to register legacy SSO account");

            // Keys are deleted only when Start had already chosen a key id and the pair belongs to
            // this attempt. For example, a failed request for a new account removes its new pair,
            // while a failed re-registration keeps the stored pair.
            if (!string.IsNullOrEmpty(_rsaKeysStoreKeyId) && _rsaKeysCreatedForAttempt)
                _RSAKeysHelper.DeleteKeys(_rsaKeysStoreKeyId);

            // After this preference is removed, OnSuccess on a later attempt goes to the app shell
            // unless the preference is set again.
            bool isTemporaryMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            if (isTemporaryMode)
            {
                _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
                Preferences.Remove(Defines.IS_TEMPORARY_PIN_MODE);
            }

            _diagnosticService.TrackError(ex);
            _diagnosticService.TrackEvent("FailedSSORegistration");
        }
    }
}
