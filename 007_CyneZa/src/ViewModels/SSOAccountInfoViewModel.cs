/*
 * Shows the details of one SSO account that is passed in at navigation, and lets the user delete
 * the account or start configuring an NFC tag for it. OnNavigatingTo stores the account and fills
 * the bound text properties. When IsValvavanSSOAccount is false, it also starts a background load
 * that checks profile permission, looks for a linked workstation credential, gets a token and
 * fetches a 4-byte key into _nfcProtectionKey. ConfigureNfc later passes that key and a fresh
 * token to the scanner page. Both commands run off the UI thread behind interlocked gates, and
 * server action exceptions go through OnServerActionExceptionAsync, which can close this page.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.NFC;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;
using CyneZa.Exceptions;
using System.Net.Http;
using System.Linq;

namespace CyneZa.ViewModels;

public class SSOAccountInfoViewModel : ViewModelBase
{
    readonly IPopUpsManager _popUpsManager;
    readonly INavigationService _navigationService;
    readonly IGenericOperationsFactory _operationsFactory;
    readonly IAuthTokenProvider _authTokenProvider;
    readonly IWebApiClient _webApiClient;
    readonly IDiagnosticService _diagnosticService;
    readonly IToastsManager _toastsManager;
    readonly INativeNfcService _nfcService;
    readonly IWorkstationAccountsService _workstationAccountsService;
    readonly IUserProfileService _userProfileService;
    readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
    readonly ISSOAccountsService _ssoAccountsService;
    readonly ILogger<SSOAccountInfoViewModel> _logger;

    /// <summary>
    /// Set only in OnNavigatingTo from the navigation parameter; the commands and the background
    /// key load all read it, so they rely on navigation having happened first.
    /// </summary>
    SSOAccountModel _accountModel;

    string _userName;
    string _serviceName;
    string _enrollDate;
    string _lastLogonTime;
    bool _isNfcConfigurationAvailable;
    bool _isDeleteBusy;

    /// <summary>
    /// True while the delete flow (resolve model → show confirm popup) is running.
    /// Bound to UI to disable the delete button and prevent double-click.
    /// </summary>
    public bool IsDeleteBusy
    {
        get => _isDeleteBusy;
        set => SetProperty(ref _isDeleteBusy, value);
    }

    /// <summary>
    /// Entry gate for ConfigureNfc only: 0 means idle and 1 means a run is in progress.
    /// </summary>
    int _onNavigatedLock = 0;
    /// <summary>
    /// Single-entry guard for <see cref="DeleteAccountAsync"/>.
    /// Interlocked CAS sets it to 1 on entry, resets to 0 on exit (success or error).
    /// </summary>
    int _deleteAccountStartGate;

    /// <summary>
    /// Stays null until the background load succeeds; when set it is exactly 4 bytes, because
    /// GetNfcProtectionKeyAsync rejects any other length, and IsNfcConfigurationAvailable tracks
    /// whether it is set.
    /// </summary>
    byte[] _nfcProtectionKey;

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    /// <summary>
    /// Backed by _serviceName and filled from the account's ServerName.
    /// </summary>
    public string ServerName
    {
        get => _serviceName;
        set => SetProperty(ref _serviceName, value);
    }

    public string EnrollDate
    {
        get => _enrollDate;
        set => SetProperty(ref _enrollDate, value);
    }

    public string LastLogonTime
    {
        get => _lastLogonTime;
        set => SetProperty(ref _lastLogonTime, value);
    }

    public bool IsNfcConfigurationAvailable
    {
        get => _isNfcConfigurationAvailable;
        set => SetProperty(ref _isNfcConfigurationAvailable, value);
    }

    public Command DeleteCommand { get; }
    public Command ConfigureNfcCommand { get; }

    public SSOAccountInfoViewModel(
        IPopUpsManager popUpsManager,
        INavigationService navigationService,
        IGenericOperationsFactory operationsFactory,
        IAuthTokenProvider authTokenProvider,
        IWebApiClient webApiClient,
        IToastsManager toastsManager,
        INativeNfcService nfcService,
        IWorkstationAccountsService workstationAccountsService,
        IUserProfileService userProfileService,
        IDiagnosticService diagnosticService,
        ISSOAccountSynchronizationService ssoAccountSynchronizationService,
        ISSOAccountsService ssoAccountsService,
        ILogger<SSOAccountInfoViewModel> logger)
    {
        _popUpsManager = popUpsManager;
        _navigationService = navigationService;
        _operationsFactory = operationsFactory;
        _authTokenProvider = authTokenProvider;
        _webApiClient = webApiClient;
        _diagnosticService = diagnosticService;
        _toastsManager = toastsManager;
        _nfcService = nfcService;
        _workstationAccountsService = workstationAccountsService;
        _userProfileService = userProfileService;
        _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
        _ssoAccountsService = ssoAccountsService;
        _logger = logger;

        // Each command wraps its async method in Task.Run and discards the task, so the tap
        // returns at once and the work runs on the thread pool; that is why the methods marshal
        // bound-property changes through MainThread.
        DeleteCommand = new Command(() => _ = Task.Run(DeleteAccountAsync));

        ConfigureNfcCommand = new Command(() => _ = Task.Run(ConfigureNfc));
    }


    async Task ConfigureNfc()
    {
        // CompareExchange moves 0 to 1 only for the first caller; a second tap during a run sees 1
        // and returns silently, and the finally resets the gate for the next tap.
        if (Interlocked.CompareExchange(ref _onNavigatedLock, 1, 0) == 0)
        {
            try
            {
                if (_nfcService.NfcStatus == NfcStatus.Disabled)
                {
                    // Disabled NFC gets a confirmation popup whose action is OnOpenSettings;
                    // Unavailable gets an error toast; only Enabled goes on to navigation.
                    await _popUpsManager.ShowConfirmationPopup(LocalizedResources.Instance["ConfirmationPopup.NfcEnable.Title"],
                        LocalizedResources.Instance["ConfirmationPopup.NfcEnable.Description"],
                        LocalizedResources.Instance["Button.Settings"],
                        OnOpenSettings);
                    return;
                }
                else if(_nfcService.NfcStatus == NfcStatus.Unavailable)
                {
                    _toastsManager.ShowErrorToast(LocalizedResources.Instance["NfcProgrammingPage.Error.NfcUnavailable"], "", false, 3000);
                    return;
                }
                else if(_nfcService.NfcStatus == NfcStatus.Enabled)
                {
                    // The id is captured up front for the server-exception callback, which returns
                    // early when it is null or empty.
                    var accountId = _accountModel?.Id;

                    var nfcResult = await ErrorsHandler.HandleCloudServerOperationErrors(
                        operation: async () =>
                        {
                            // A token is fetched on every tap and handed to the scanner page
                            // together with the key that was loaded at navigation.
                            var serverUrl = UriUtils.GetUrlFromServerName(_accountModel.ServerName);
                            var jwt = await _authTokenProvider.GetToken();
                            var parameters = new NfcConfigurationScannerParameters(serverUrl, jwt, _nfcProtectionKey);
                            await _navigationService.NavigateToPage<NfcConfigurationScannerPage>(parameters);
                            return new OperationResult(true, LocalizedResources.Instance["ConfigureNfc.Result.Success"], 3000);
                        },
                        OnError,
                        onServerActionException: ex => OnServerActionExceptionAsync(ex, accountId));

                    // Only a failed result produces a toast here; OnError, passed to the handler,
                    // logs the exception and tracks it.
                    if (!nfcResult.Success)
                    {
                        _toastsManager.ShowErrorToast(nfcResult.ResultTitle, "", false, 3000);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _onNavigatedLock, 0);
            }
        }
    }


    async Task DeleteAccountAsync()
    {
        // Same single-entry pattern as ConfigureNfc, so a double tap on delete starts only one
        // flow.
        if (Interlocked.CompareExchange(ref _deleteAccountStartGate, 1, 0) != 0)
            return;

        // The busy flag is set before the policy check, so the button is disabled for the whole
        // lookup.
        await MainThread.InvokeOnMainThreadAsync(() => IsDeleteBusy = true);

        try
        {
            // True means the policy blocked deletion and a toast was already shown, so no
            // confirmation appears.
            if(!await TryNotifyIfV4DeleteBlockedByPolicyAsync())
            {
                var operationModel = _operationsFactory.CreateDeletingSSOAccountModel(_accountModel);
                // OnDeleteConfirmed runs only from the popup's confirm action; it sets
                // IsDeleteBusy again itself, because this method's finally clears the flag and the
                // gate once this call returns.
                await _popUpsManager.ShowConfirmationPopup(
                    operationModel.Title,
                    operationModel.Info,
                    LocalizedResources.Instance["Button.Delete"],
                    () => OnDeleteConfirmed(operationModel),
                    isCritical: true);
            }
            else
            {
                return;
            }

        }
        finally
        {
            await MainThread.InvokeOnMainThreadAsync(() => IsDeleteBusy = false);
            Interlocked.Exchange(ref _deleteAccountStartGate, 0);
        }
    }

    async Task OnDeleteConfirmed(GenericOperationModel operationModel)
    {
        await MainThread.InvokeOnMainThreadAsync(() => IsDeleteBusy = true);
        try
        {
            // The order is OperationTask, then OnSuccessTask or the optional OnErrorTask, then one
            // toast; an exception from any of these is logged, tracked and shown as a generic
            // error.
            OperationResult result = await operationModel.OperationTask();

            if (result.Success)
            {
                await operationModel.OnSuccessTask();
                SetResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"]);
            }
            else
            {
                if (operationModel.OnErrorTask != null)
                    await operationModel.OnErrorTask.Invoke();

                SetResult(false, result.ResultTitle, result.ResultDescription);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception on execution of generic operation");
            OnError(ex);
            SetResult(false,
                        title: LocalizedResources.Instance["Exception.Generic"],
                        message: ex.GetExceptionMessage());
        }
        finally
        {
            // Closing all popups here also removes the confirmation popup that started this call.
            await _popUpsManager.CloseAllPopups();
            await MainThread.InvokeOnMainThreadAsync(() => IsDeleteBusy = false);
        }
    }

    /// <summary>
    /// Returns false when there is no account model, skipping the service call, and true only when
    /// the service says the account cannot be deleted.
    /// </summary>
    async Task<bool> TryNotifyIfV4DeleteBlockedByPolicyAsync()
    {
        if (_accountModel == null)
            return false;

        bool canDelete = await _ssoAccountsService.CanDeleteSsoAccountAsync(_accountModel.Id);
        if (canDelete)
            return false;

        SetResult(false, LocalizedResources.Instance["SSOAccount.DeleteRestrictedByPolicy"], string.Empty);
        return true;
    }

    /// <summary>
    /// On success a single toast shows the message if it is non-empty and the title otherwise:
    /// SetResult(true, "Done") shows "Done", while SetResult(true, "Done", "Removed") shows
    /// "Removed". On failure both are passed to the error toast.
    /// </summary>
    void SetResult(bool isSuccess, string title, string message = "")
    {
        if (isSuccess)
        {
            if (string.IsNullOrEmpty(message))
                _toastsManager.ShowSuccessToast(title);
            else
                _toastsManager.ShowSuccessToast(message);
        }
        else
            _toastsManager.ShowErrorToast(title, message);
    }

    public override Task OnNavigatingTo(object parameter)
    {
        // The as cast yields null for any other parameter type, and the next lines dereference it,
        // so callers must pass an SSOAccountModel.
        _accountModel = parameter as SSOAccountModel;

        UserName = _accountModel.UserName;
        ServerName = _accountModel.ServerName;
        EnrollDate = _accountModel.CreatedDateTime.ToString();

        // A last-logon value equal to its type's default is shown as the "--:--" placeholder
        // instead of being formatted.
        if (_accountModel.LastLogonDateTime == default)
            LastLogonTime = "--:--";
        else
            LastLogonTime = _accountModel.LastLogonDateTime.ToString();

        if (_accountModel.IsValvavanSSOAccount == false)
        {
            // Fire and forget, so navigation is not delayed; IsNfcConfigurationAvailable keeps its
            // current value until the load finishes.
            _ = TryLoadPasswordForNfcConfiguration();
        }

        return base.OnNavigatingTo(parameter);
    }

    async Task TryLoadPasswordForNfcConfiguration()
    {
        try
        {
            // Check if NFC configuration is allowed by user profile policy
            bool nfcConfigAllowed;
            // A failed permission check counts as not allowed, so NFC stays unavailable and the
            // error is only logged.
            try
            {
                nfcConfigAllowed = await _userProfileService.CanConfigureNfcForCredentialAsync(_accountModel.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking NFC configuration permission from user profile");
                nfcConfigAllowed = false;
            }

            if (!nfcConfigAllowed)
            {
                _logger.LogInformation("NFC configuration not allowed by user profile for credential {credentialId}", _accountModel.Id);
                IsNfcConfigurationAvailable = false;
                return;
            }

            var serverUrl = UriUtils.GetUrlFromServerName(_accountModel.ServerName);

            // Check if this ssoAccount corresponds to a workstation account - only then the NFC protection key is loaded
            var wsAccounts = await _workstationAccountsService.GetAllCredentials();
            // The key is loaded only when some workstation credential's V4SSOAccountId equals this
            // account's Id.
            if (wsAccounts.Any(wa => wa.V4SSOAccountId == _accountModel.Id))
            {
                // Initialize auth settings and wait for token to ensure JWT is available
                _authTokenProvider.Initialize(serverUrl, _accountModel.Id);
                var jwt = await _authTokenProvider.GetToken();

                await _popUpsManager.ShowLoadingPopup();
                try
                {
                    // The outer try still covers the workstation lookup, Initialize and GetToken,
                    // which sit outside this inner try.
                    var nfcKey = await GetNfcProtectionKeyAsync(serverUrl, jwt);
                    _nfcProtectionKey = nfcKey;
                    // A null key, which means both attempts failed, leaves configuration
                    // unavailable.
                    IsNfcConfigurationAvailable = _nfcProtectionKey != null;
                }
                catch (ServerActionException ex)
                {
                    _logger.LogError(ex, "Server action exception while loading NFC protection key");
                    await OnServerActionExceptionAsync(ex, _accountModel?.Id);
                    IsNfcConfigurationAvailable = false;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while loading NFC protection key");
                    IsNfcConfigurationAvailable = false;
                }
                finally
                {
                    await _popUpsManager.CloseLoadingPopup();
                }
            }
            else
            {
                // No workstation account - NFC configuration is unavailable
                _logger.LogInformation("No workstation credential linked to account {accountId}, NFC configuration will be unavailable", _accountModel.Id);
                IsNfcConfigurationAvailable = false;
            }
        }
        catch (ServerActionException ex)
        {
            _logger.LogError(ex, "Server action exception while loading NFC protection key");
            await OnServerActionExceptionAsync(ex, _accountModel?.Id);
            IsNfcConfigurationAvailable = false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while loading NFC protection key");
            IsNfcConfigurationAvailable = false;
        }
    }

    async Task<byte[]> GetNfcProtectionKeyAsync(string serverUrl, string jwt)
    {
        // Two tries: attempt 1 uses the jwt passed in and attempt 2 asks the provider again. For
        // example, a 401 on attempt 1 revokes that token, and attempt 2 requests another one; if
        // attempt 2 also fails in a caught way, the loop ends and null is returned.
        const int maxAttempts = 2;

        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                if (attempt > 1)
                {
                    jwt = await _authTokenProvider.GetToken();
                }

                var nfcProtectionKey = await _webApiClient.GetNfcProtectionKey(serverUrl, jwt);
                // Bad Base64 and the length check below throw exceptions this loop does not catch,
                // so they go straight to the caller's catch blocks without a retry.
                var passwordBytes = Convert.FromBase64String(nfcProtectionKey);

                // Four raw bytes arrive as an 8-character Base64 string with "==" padding; any
                // other decoded length is rejected.
                if (passwordBytes.Length != 4)
                {
                    throw new Exception("NFC password length is not 4 bytes");
                }

                return passwordBytes;
            }
            catch (ServerActionException ex)
            {
                _logger.LogError(ex, "Server action exception happened while getting NFC protection key (attempt {attempt})", attempt);
                await OnServerActionExceptionAsync(ex, _accountModel?.Id);
                // The token just used is revoked before attempt 2 requests one from the provider.
                _authTokenProvider.Revoke(jwt);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized ||
                                                 ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                _logger.LogError(ex, "Invalid JWT while getting NFC protection key (attempt {attempt})", attempt);
                _authTokenProvider.Revoke(jwt);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "HttpRequestException happened while getting NFC protection key (attempt {attempt})", attempt);
            }
        }

        return null;
    }

    async Task OnServerActionExceptionAsync(ServerActionException ex, string accountId)
    {
        // With no account id there is nothing to synchronize, so the exception is dropped here.
        if (string.IsNullOrEmpty(accountId))
        {
            return;
        }

        var recovered = await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, accountId);
        // The page is closed and navigation goes back only when the code is "mobile_not_found" and
        // the synchronization service reports recovery; in every other case the service's handling
        // is all that happens.
        if (ex.ErrorCode == "mobile_not_found" && recovered)
        {
            var msg = ErrorMessageHelper.GetMessageFromServerActionException(ex);
            _toastsManager.ShowErrorToast(msg);

            await _navigationService.Close<SSOAccountInfoPage>(true);
            await _navigationService.NavigateBack();
        }
    }

    async Task OnOpenSettings()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Shared error callback for the NFC operation handler and the catch in OnDeleteConfirmed; it
    /// logs the exception and sends it to diagnostics.
    /// </summary>
    void OnError(Exception ex)
    {
        _logger.LogError(ex, "Failed to start NFC configuration");
        _diagnosticService.TrackError(ex);
    }
}
