/*
 * Registers this device's software vault with a HES server for a legacy SSO account and stores the
 * account locally. LegacySSORegistrationParams carries the invitation data, and GetModel saves the
 * first-registration flag on the instance and wraps Start in a confirmation operation. Start can
 * first initialize encryption with a temporary PIN. It then reuses the id of an account with the
 * same user name and server URL or makes a new GUID, creates an RSA key pair only for a new
 * account, and proves the invitation with a TOTP code. When the server accepts, it writes the
 * account record and caches phone details. OnError removes a key pair made by the failed run and
 * clears temporary PIN mode, and OnSuccess picks the next root page from that mode.
 */
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Models.Workstations.HesServer;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using OtpNet;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.SSO;

/// <summary>
/// Immutable carrier for the invitation values Start needs; every value is set once in the
/// constructor.
/// </summary>
internal class LegacySSORegistrationParams
{
    public string ServerUrl { get; }
    public string UserId { get; }
    public string SessionId { get; }
    public string SwVaultId { get; }
    /// <summary>
    /// Base32 text that Start decodes to compute the TOTP verification code; text that is not valid
    /// Base32 makes Start fail and run OnError.
    /// </summary>
    public string OtpSecret { get; }
    public string UserName { get; }

    public LegacySSORegistrationParams(
        string serverUrl,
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
}

/// <summary>
/// This class is responsible for registering with legacy SSO services over mobile SWV login (that use invitation link from HES server that doesn't contain login info inside)
/// </summary>
internal class LegacySSORegistrationProcessor
{
    private readonly INavigationService _navigationService;
    private readonly IPhoneInfoService _phoneInfoService;
    private readonly IHesConnectionsManager _hesConnectionsManager;
    private readonly IWebApiClient _apiRequests;
    private readonly IValvavanSSOAccountService _valvavanSSOAccountService;
    private readonly IDiagnosticService _diagnosticService;
    private readonly RSAKeysHelper _RSAKeysHelper;
    private readonly EncryptionInitializationHelper _encryptionInitializationHelper;
    private readonly ILogger _log;

    /// <summary>
    /// Set in Start from the account id and read by OnError to find the keys to delete.
    /// </summary>
    private string _rsaKeysStoreKeyId;
    /// <summary>
    /// Set by GetModel and read later by Start, so the value in effect is the one from the last
    /// GetModel call on this instance.
    /// </summary>
    private bool _isVeryFirstRegistrationOperation;
    /// <summary>
    /// Reset at the start of each run and set only after CreateKeyPair succeeds, so OnError deletes
    /// keys made by this run and never the keys of an existing account.
    /// </summary>
    private bool _keyPairCreatedByThisRun;

    public LegacySSORegistrationProcessor(
        INavigationService navigationService,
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
    /// isVeryFirstRegistrationOperation also makes the operation page a locking page; the server
    /// host shown in the prompt comes from parsing ServerUrl as a Uri.
    /// </summary>
    public GenericOperationModel GetModel(LegacySSORegistrationParams registrationParams,
                                          bool isVeryFirstRegistrationOperation,
                                          bool hideBackButton = false)
    {
        _isVeryFirstRegistrationOperation = isVeryFirstRegistrationOperation;

        return new GenericOperationModel(registrationParams.UserName,
                                         string.Format(LocalizedResources.Instance["Label.RegistrationConfirmationPage.Content"], new Uri(registrationParams.ServerUrl).Host),
                                        () =>
                                        {
                                            return Start(registrationParams);
                                        },
                                        onSuccess: OnSuccess, isLockingPage: isVeryFirstRegistrationOperation, hideBackButton: hideBackButton);
    }

    /// <summary>
    /// If temporary PIN mode is still set after success, SetPinPage becomes the root page;
    /// otherwise the main AppShell does.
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

    private async Task<OperationResult> Start(LegacySSORegistrationParams registrationParams)
    {
        var result = await ErrorsHandler.HandleHesServerOperationErrors(
            async () =>
            {
                // Cleared before any step that can throw, so a failure early in this run cannot
                // delete keys on the strength of a previous run.
                _keyPairCreatedByThisRun = false;
                if (_isVeryFirstRegistrationOperation)
                {
                    // Only the very first registration initializes encryption; a false result is
                    // turned into an exception so the failure goes through OnError.
                    bool success = await _encryptionInitializationHelper.TryInitializeEncryptionWithTemporaryPinAsync();
                    if (!success)
                    {
                        _log.LogError("Failed to initialize encryption with temporary PIN");
                        throw new Exception("Failed to initialize encryption for registration");
                    }
                }

                _log.LogInformation($"Started SSO registration on server {registrationParams.ServerUrl}");

                // Check if there is already an account with the same username and server name
                var allAccounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
                // The match uses exact string equality on both user name and server URL, and
                // includes migrated accounts, so a migrated account keeps its id too.
                var sSOAccountModel = allAccounts.FirstOrDefault(x => x.UserName == registrationParams.UserName
                                                         && x.ServerUrl == registrationParams.ServerUrl);


                // If there is an existing account, use the same unique identifier for it
                string accountId;

                if (sSOAccountModel == null)
                {
                    // Create a new Guid for the account if there is no already existing account
                    accountId = Guid.NewGuid().ToString();
                }
                else
                {
                    // Reusing the id keeps the same key store id, so the existing RSA key pair is
                    // sent again instead of a new one being made.
                    accountId = sSOAccountModel.Id;
                }


                // Generate unique storage key Id for the Public and Private RSA key
                _rsaKeysStoreKeyId = ("ValvavanAuthKey_" + accountId);

                // Generate OTP
                var otp = new Totp(Base32Encoding.ToBytes(registrationParams.OtpSecret)).ComputeTotp();

                // Generate RSA key pair for a new account and get base64 public key 
                if (sSOAccountModel == null)
                {
                    // Runs only for a new account, before any server call, which is why OnError
                    // must delete this pair when the request fails.
                    _RSAKeysHelper.CreateKeyPair(_rsaKeysStoreKeyId);
                    _keyPairCreatedByThisRun = true;
                }

                string model = _phoneInfoService.GetDeviceModel();
                string os = _phoneInfoService.GetOsWithVersion();

                // For an existing account this reads the key pair stored at its earlier
                // registration under the same id.
                string rSAPublicKey = _RSAKeysHelper.GetBase64PublicKey(_rsaKeysStoreKeyId);

                var softwareVaultInfo = new SoftwareVaultInfoDTO()
                {
                    Id = registrationParams.SwVaultId,
                    Model = model,
                    OS = os,
                    ClientAppVersion = VersionTracking.CurrentVersion,
                    RSAPublicKey = rSAPublicKey
                };

                // The request combines the invitation's session and user ids, the TOTP code and
                // the device and vault details with the public key.
                var registerLegacySSODto = new SoftwareVaultRegisterDTO
                {
                    SessionId = registrationParams.SessionId,
                    UserId = registrationParams.UserId,
                    VerificationCode = otp,
                    SoftwareVaultInfo = softwareVaultInfo
                };

                // A false result means the server rejected the registration and becomes a
                // localized server exception below.
                var isSuccess = await _apiRequests.RegisterSoftwareVaultRequest(registrationParams.ServerUrl, registerLegacySSODto);

                if (isSuccess)
                {
                    // If there is an existing account, replace it
                    sSOAccountModel = allAccounts.FirstOrDefault(x => x.UserName == registrationParams.UserName
                                                             && x.ServerUrl == registrationParams.ServerUrl);

                    // The search runs over the same list fetched before the request, so it finds
                    // the same existing account as the first search.
                    if (sSOAccountModel != null)
                    {
                        _log.LogInformation("Updating legacy SSO account");

                        // Delete with existing accountId
                        await _valvavanSSOAccountService.Delete(accountId);
                        // The old record is deleted and recreated under the same id, carrying the
                        // current invitation's vault id and user id.
                        await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters()
                        {
                            Id = accountId,
                            ServerUrl = registrationParams.ServerUrl,
                            SwVaultId = registrationParams.SwVaultId,
                            UserId = registrationParams.UserId,
                            UserName = registrationParams.UserName
                        });
                        // The cached HES connection built for the old record is dropped so none
                        // stays cached for it.
                        await _hesConnectionsManager.RemoveConnection(sSOAccountModel.ServerUrl, sSOAccountModel.Id);
                    }
                    else
                    {
                        // A new account gets the GUID generated above, the same id its RSA key
                        // store id was built from.
                        await _valvavanSSOAccountService.Create(new ValvavanSSOAccountParameters()
                        {
                            Id = accountId,
                            ServerUrl = registrationParams.ServerUrl,
                            SwVaultId = registrationParams.SwVaultId,
                            UserId = registrationParams.UserId,
                            UserName = registrationParams.UserName
                        });
                    }

                    // Cache phone's operating system and application version
                    var phoneInfo = new PhoneInfo()
                    {
                        CurrentAppVersion = VersionTracking.CurrentVersion,
                        OsVersion = _phoneInfoService.GetOsWithVersion(),
                        Model = _phoneInfoService.GetDeviceModel()
                    };
                    // One cache entry is kept per server URL: the cache prefix, an underscore,
                    // then the URL.
                    string cacheKey = Defines.PHONE_INFO_CACHE + "_" + registrationParams.ServerUrl;
                    _phoneInfoService.CachePhoneInfo(phoneInfo, cacheKey);

                    _diagnosticService.TrackEvent("SuccessfulSSORegistration");
                }
                else
                {
                    // Thrown inside the handler, so OnError removes a key pair this run created.
                    throw new LocalizationException("Exception.Server");
                }

                // Reached only on server success, since the rejection path throws before it.
                Preferences.Set(Defines.IS_REGISTERED, true);

                _log.LogInformation("Successfully finished SSO registration");

                string successMessage = LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"];
                // The default toast duration is 3000; the first registration raises it to 5000 and
                // appends the PIN setup hint to the message.
                int toastMessageDuration = 3000;
                if (_isVeryFirstRegistrationOperation)
                {
                    successMessage += ". " + LocalizedResources.Instance["SetPinPage.Toast.Info"];
                    toastMessageDuration = 5000;
                }

                return new OperationResult(true, successMessage, toastMessageDuration);
            },
            ex => OnError(ex));
        // The result comes from the error handler, whether it is the success result or the outcome
        // after OnError ran.
        return result;
    }

    /// <summary>
    /// Runs for any exception from Start, including encryption setup, TOTP generation and server
    /// rejection.
    /// </summary>
    private void OnError(Exception ex)
    {
        _log.LogError(ex, "Exception when trying to register legacy SSO account");

        // The run flag and the key id guard against deleting keys that belong to an existing
        // account or were never created.
        if (_keyPairCreatedByThisRun && !string.IsNullOrEmpty(_rsaKeysStoreKeyId))
            _RSAKeysHelper.DeleteKeys(_rsaKeysStoreKeyId);

        // Removing the temporary PIN mode flag means OnSuccess on a later successful run will not
        // send the user to SetPinPage unless the flag is set again.
        bool isTemporaryPinMode = Preferences.Get(Defines.IS_TEMPORARY_PIN_MODE, false);
        if (isTemporaryPinMode)
        {
            _log.LogInformation("Registration failed in temporary PIN mode. Cleaning up encryption state.");
            // Clear temporary PIN mode flag
            Preferences.Remove(Defines.IS_TEMPORARY_PIN_MODE);
        }

        _diagnosticService.TrackError(ex);
        _diagnosticService.TrackEvent("FailedSSORegistration");
    }
}
