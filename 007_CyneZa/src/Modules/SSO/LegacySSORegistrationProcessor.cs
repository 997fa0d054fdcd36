/*
 * Registers this device's software vault with an HES server for one user and stores the resulting
 * Valvavan SSO account locally. LegacySSORegistrationParams carries the caller's values, and
 * GetModel stores the first-registration flag and wraps Start and OnSuccess into a confirmation
 * operation. Start reuses the id of a stored account with the same user name and server URL, or
 * makes a new id and RSA key pair. It sends the vault info with a TOTP code, then rewrites or
 * creates the account record and caches phone info. Start and OnError share the key name and a
 * flag marking a key pair made in this run, so OnError deletes only keys that run created.
 */
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using Valvavan.SDK.Communication.Utils;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages.PinPages;
using CyneZa.Sessions;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using OtpNet;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules.SSO
{
    /// <summary>
    /// Immutable holder for what a registration needs; OtpSecret must be Base32 text, since Start
    /// decodes it with Base32Encoding.
    /// </summary>
    internal class LegacySSORegistrationParams
    {
        public LegacySSORegistrationParams(string serverUrl,
            string userId,
            string sessionId,
            string swVaultId,
            string otpSecret,
            string userName)
        {
            ServerUrl = serverUrl;
            UserId = userId;
            SessionId = sessionId;
            SwVaultId = swVaultId;
            OtpSecret = otpSecret;
            UserName = userName;
        }

        public string ServerUrl           { get; }
        public string UserId              { get; }
        public string SessionId           { get; }
        public string SwVaultId           { get; }
        public string OtpSecret           { get; }
        public string UserName            { get; }
    }

    internal class LegacySSORegistrationProcessor
    {
        private readonly INavigationService _navigationService;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IHesConnectionsManager _hesConnectionsManager;
        private readonly IWebApiClient _apiRequests;
        private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly RSAKeysHelper _RSAKeysHelper;
        private readonly IEncryptionService _encryptionService;
        private readonly DataSessions _dataSessions;
        private readonly ILogger _log;
        /// <summary>
        /// Built in Start from the account id and kept in a field so OnError can reach it.
        /// </summary>
        private string _rsaKeysStoreKeyId;
        /// <summary>
        /// Set by GetModel and read by Start for the encryption setup and the success message, so
        /// GetModel has to run before the operation; an instance keeps the value from its latest
        /// GetModel call.
        /// </summary>
        private bool _isVeryFirstRegistrationOperation;
        private bool _keyPairCreatedByThisRun;

        public LegacySSORegistrationProcessor(
            INavigationService navigationService,
            IPhoneInfoService phoneInfoService,
            IHesConnectionsManager hesConnectionsManager,
            IWebApiClient apiRequests,
            IValvavanSSOAccountService valvavanSSOAccountService,
            IDiagnosticService diagnosticService,
            RSAKeysHelper rSAKeysHelper,
            IEncryptionService encryptionService,
            DataSessions dataSessions,
            ILogger log)
        {
            _dataSessions = dataSessions;
            _navigationService = navigationService;
            _phoneInfoService = phoneInfoService;
            _hesConnectionsManager = hesConnectionsManager;
            _apiRequests = apiRequests;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _diagnosticService = diagnosticService;
            _RSAKeysHelper = rSAKeysHelper;
            _encryptionService = encryptionService;
            _log = log;
        }

        /// <summary>
        /// hideBackButton defaults to false, so the back button shows unless the caller asks
        /// otherwise.
        /// </summary>
        public GenericOperationModel GetModel(LegacySSORegistrationParams registrationParams, bool isVeryFirstRegistrationOperation, bool hideBackButton = false)
        {
            _isVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;

            return new GenericOperationModel(
                        title: registrationParams.UserName,
                        info: string.Format(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Content"], new Uri(registrationParams.ServerUrl).Host),
                        operationTask: () => Start(registrationParams),
                        onSuccessTask: OnSuccess,
                        isVeryFirstRegistrationOperation: isVeryFirstRegistrationOperation,
                        hideBackButton: hideBackButton);
        }

        private async Task OnSuccess()
        {
            // The setting defaults to false when absent; when it is true the user is sent to set a
            // PIN instead of to the main shell.
            var isTemporaryPinMode = AppSettings.Get(Defines.IS_TEMPORARY_PIN_MODE, false);

            if (isTemporaryPinMode)
            {
                // In temporary PIN mode, navigate to PIN setup page
                _log.LogInformation("Registration successful. Navigating to PIN setup page.");
                await _navigationService.SetRootPage<SetPinPage>();
            }
            else
            {
                await _navigationService.SetRootPage<AppShell>();
            }
        }

        private async Task<OperationResult> Start(LegacySSORegistrationParams registrationParams)
        {
            var result = await ErrorsHandler.HandleHesServerOperationErrors(async () =>
            {
                // Reset on every run. Otherwise a flag left true by an earlier run that created
                // keys would make a later failed run delete keys that now belong to a stored
                // account.
                _keyPairCreatedByThisRun = false;
                // The flow stays open for the whole registration and is disposed when the lambda
                // exits, normally or by exception.
                using var flow = _dataSessions.BeginFlow();

                if (_isVeryFirstRegistrationOperation)
                {
                    // Only the very first registration prepares encryption. A false result is
                    // turned into an exception so that the failure goes through OnError.
                    var isReady = await _encryptionService.PrepareForRegistrationAsync();
                    if (!isReady) 
                    {
                        _log.LogError("Failed to hold the master key for the registration");
                        throw new Exception("Failed to initialize encryption for registration");
                    }
                }

                _log.LogInformation("Started SSO registration on server " + registrationParams.ServerUrl);

                // Check if this account already exists (for update scenario)
                // Use GetAllIncludingMigrated to also check PG-migrated accounts
                var allAccounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
                // Matching uses exact, case-sensitive string equality on both user name and server
                // URL, so URLs that differ only by a trailing slash count as different accounts.
                // Migrated accounts are part of the list, so their ids are reused too.
                var existingAccount = allAccounts.FirstOrDefault(x =>
                    x.UserName == registrationParams.UserName &&
                    x.ServerUrl == registrationParams.ServerUrl);

                // If existing account found, use its ID to preserve Fido2 credential links
                string accountId;
                if (existingAccount == null)
                {
                    accountId = Guid.NewGuid().ToString();
                }
                else
                {
                    accountId = existingAccount.Id;
                }

                // Must keep the same format as the name DeleteSSOAccountProcessor builds, or that
                // deletion would target a different key.
                _rsaKeysStoreKeyId = $"ValvavanAuthKey_{accountId}";

                // The secret is decoded from Base32 and a time-based code is computed now, so the
                // code depends on the device clock at this moment.
                var otp = new Totp(Base32Encoding.ToBytes(registrationParams.OtpSecret));
                var verificationCode = otp.ComputeTotp();

                // For a new account the key pair is created before the request because its public
                // key is part of the request. A stored account keeps its existing key pair.
                if (existingAccount == null)
                {
                    _RSAKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);
                    _keyPairCreatedByThisRun = true;
                }

                var model = _phoneInfoService.GetDeviceModel();
                var os = _phoneInfoService.GetOsWithVersion();
                // For a stored account this reads the key pair made at its earlier registration,
                // since none is created above.
                var publicKey = _RSAKeysHelper.GetBase64PublicKey(_rsaKeysStoreKeyId);

                var swVaultInfo = new SoftwareVaultInfoDTO
                {
                    Id = registrationParams.SwVaultId,
                    Model = model,
                    OS = os,
                    ClientAppVersion = VersionTracking.CurrentVersion,
                    RSAPublicKey = publicKey
                };

                var registerSwDevice = new SoftwareVaultRegisterDTO
                {
                    SessionId = registrationParams.SessionId,
                    UserId = registrationParams.UserId,
                    VerificationCode = verificationCode,
                    SoftwareVaultInfo = swVaultInfo
                };

                // A false answer leads to the LocalizationException below, so no account is
                // written and OnError removes any key pair made in this run.
                var serverResponse = await _apiRequests.RegisterSoftwareVaultRequest(registrationParams.ServerUrl, registerSwDevice);

                if (serverResponse)
                {
                    // Same lookup on the same list as before the request, so it yields the same
                    // account.
                    existingAccount = allAccounts.FirstOrDefault(x =>
                        x.UserName == registrationParams.UserName &&
                        x.ServerUrl == registrationParams.ServerUrl);

                    if (existingAccount != null)
                    {
                        // Update existing account
                        _log.LogInformation("Updating legacy SSO account");

                        // Delete and recreate with same ID to preserve Fido2 credential links
                        await _valvavanSSOAccountService.Delete(accountId);
                        // The record comes back under its old id, now with the vault id, user id
                        // and server URL from this registration.
                        await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters
                        {
                            Id = accountId,
                            ServerUrl = registrationParams.ServerUrl,
                            SwVaultId = registrationParams.SwVaultId,
                            UserId = registrationParams.UserId,
                            UserName = registrationParams.UserName
                        });

                        // Drops the HES connection held under the stored account's server URL and
                        // id.
                        await _hesConnectionsManager.RemoveConnection(existingAccount.ServerUrl, existingAccount.Id);
                    }
                    else
                    {
                        // Create new account
                        await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters
                        {
                            Id = accountId,
                            ServerUrl = registrationParams.ServerUrl,
                            SwVaultId = registrationParams.SwVaultId,
                            UserId = registrationParams.UserId,
                            UserName = registrationParams.UserName
                        });
                    }

                    // Phone info is cached per server: for ServerUrl "srv1" the key is the value
                    // of PHONE_INFO_CACHE followed by "_srv1".
                    var key = Defines.PHONE_INFO_CACHE + "_" + registrationParams.ServerUrl;
                    var cachePhoneInfo = new PhoneInfo
                    {
                        CurrentAppVersion = VersionTracking.CurrentVersion,
                        OsVersion = _phoneInfoService.GetOsWithVersion(),
                        Model = _phoneInfoService.GetDeviceModel()
                    };
                    _phoneInfoService.CachePhoneInfo(cachePhoneInfo, key);

                    _diagnosticService.TrackEvent("SuccessfulSSORegistration", null);
                }
                else
                    throw new LocalizationException("Exception.Server");

                // Reached only after a successful server answer, because the other branch throws.
                AppSettings.Set(Defines.IS_REGISTERED, true);
                _log.LogInformation("Successfully finished SSO registration");

                var msg = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
                var timeout = 3000;
                // On the first registration the PIN toast text is appended after ". " and the
                // timeout rises from 3000 to 5000; later registrations keep the plain message and
                // 3000.
                if (_isVeryFirstRegistrationOperation)
                {
                    msg += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"];
                    timeout = 5000;
                }

                return new OperationResult(true, msg, timeout);

            }, OnError);

            return result;
        }

        private void OnError(Exception ex)
        {
            _log.LogError(ex, "Exception when trying to register legacy SSO account");

            // Keys are removed only if this run created them, so a failed re-registration of a
            // stored account keeps that account's key pair.
            if (_keyPairCreatedByThisRun && !string.IsNullOrEmpty(_rsaKeysStoreKeyId))
            {
                _RSAKeysHelper.DeleteKeys(_rsaKeysStoreKeyId);
            }

            // Clean up temporary PIN mode on registration failure
            var isTemporaryPinMode = AppSettings.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
            // After removal, the setting reads as false in OnSuccess and elsewhere until something
            // sets it again.
            if (isTemporaryPinMode)
            {
                _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
                // While the first PIN is still owed, the next attempt's PrepareForRegistrationAsync
                // sets the flag again.
                AppSettings.Remove(Defines.IS_TEMPORARY_PIN_MODE);
            }

            // The error and the failure event are reported after the local cleanup has run.
            _diagnosticService.TrackError(ex, null);
            _diagnosticService.TrackEvent("FailedSSORegistration", null);
        }
    }
}
