/*
 * Routes a scanned QR or deep-link payload to the matching app flow: registration, SSO sign-in,
 * workstation credential enrollment or workstation unlock. Each public entry point reads the
 * action with the shared QR helper, dispatches to a private Start method, and catches any
 * exception into OnError, which logs it and shows an error toast, so the private methods report
 * failure by throwing. The Start methods read more fields from the same payload, look up local SSO
 * accounts and workstation credentials through the injected services, then either build an
 * operation model with the factory and open or run it, or open a selection page when several
 * accounts fit. A boolean passed to each flow chooses between SetRootPage and NavigateToPage for
 * the resulting page.
 */
#nullable enable
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Extensions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Utils;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Utils;
using CyneZa.Utils.QrCode;
using CyneZa.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CyneZa.Modules
{
    /// <summary>
    /// Holds no mutable state of its own: every field is readonly and each call re-parses the raw
    /// payload, so one instance can handle any number of scans in turn.
    /// </summary>
    public class FlowsDirector : IFlowsDirector
    {
        /// <summary>
        /// Created here rather than injected; every Get... call below parses the same raw
        /// scannedText string, so each flow reads only the fields it needs, when it needs them.
        /// </summary>
        readonly ValvavanQrScannerHelper _qrScannerHelper = new ValvavanQrScannerHelper();
        readonly IWorkstationAccountsService _workstationAccountsService;
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly IValvavanSSOAccountService _valvavanSSOAccountService;
        readonly ISSOAccountsService _SSOAccountsService;
        readonly IToastsManager _toastsManager;
        readonly IPopUpsManager _popUpsManager;
        readonly IPasswordBasedWsCredentialsService _accountService;
        /// <summary>
        /// Used only by the cloud SSO flow to fetch sign-in assertion options; the constructor
        /// receives it under the parameter name hesApiRequests.
        /// </summary>
        readonly IWebApiClient _webApiRequests;
        readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        readonly INavigationService _navigationService;
        /// <summary>
        /// Builds the GenericOperationModel instances that GenericOperationPage opens or
        /// ExecuteOperationDirectly runs inline.
        /// </summary>
        readonly IGenericOperationsFactory _genericOperationsFactory;
        /// <summary>
        /// Used only on the first registration, to create a context so DatabaseUtils can initialize
        /// the database before anything is stored.
        /// </summary>
        readonly IDbContextFactory<ApplicationContext> _dbContextFactory;

        readonly ILogger<FlowsDirector> _log;

        public FlowsDirector(
            IWorkstationAccountsService workstationAccountsService,
            IVscWsCredentialsService vscAuthCredentialsService,
            IValvavanSSOAccountService valvavanSSOAccountService,
            ISSOAccountsService sSOAccountsService,
            IToastsManager toastsManager,
            IPopUpsManager popUpsManager,
            IPasswordBasedWsCredentialsService accountService,
            IWebApiClient hesApiRequests,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            INavigationService navigationService,
            IGenericOperationsFactory genericOperationsFactory,
            IDbContextFactory<ApplicationContext> dbContextFactory,
            ILogger<FlowsDirector> log)
        {
            // Dependencies are stored without null checks, so a missing service only shows up when
            // a flow first calls it.
            _workstationAccountsService = workstationAccountsService;
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _valvavanSSOAccountService = valvavanSSOAccountService;
            _SSOAccountsService = sSOAccountsService;
            _toastsManager = toastsManager;
            _popUpsManager = popUpsManager;
            _accountService = accountService;
            _webApiRequests = hesApiRequests;
            _fido2CredentialsService = fido2CredentialsService;
            _navigationService = navigationService;
            _genericOperationsFactory = genericOperationsFactory;
            _dbContextFactory = dbContextFactory;
            _log = log;
        }

        /// <summary>
        /// Method that opens page with specified QR Code action
        /// </summary>
        public async Task StartWorkflow(string scannedText)
        {
            // Any exception from parsing or from a Start method, including
            // NotRegisteredPhoneException and LocalizationException, ends in OnError, so the
            // caller never sees it.
            try
            {
                string action = _qrScannerHelper.GetAction(scannedText);

                // Actions without a case, including "nfc-u" which only StartWorkflowFromLink
                // handles, fall to default and nothing happens.
                switch (action)
                {
                    case "signin":
                        // Every branch here passes false as the flag, so the flows push their page
                        // with NavigateToPage and, for unlock with no accounts, throw instead of
                        // toasting directly.
                        await StartSSOAuthorization(scannedText, false);
                        break;

                    case "pla":
                        await StartPCPasswordlessEnrollment(scannedText, false);
                        break;

                    case "u":
                        await StartPCLogon(scannedText, false, false);
                        break;

                    case "ble-u":
                        await StartPCLogon(scannedText, false, true);
                        break;

                    case "la":
                        await StartPCPasswordBasedAuthEnrollment(scannedText, false);
                        break;

                    case "entrapla":
                        await StartPCEntraIdPasswordlessEnrollment(scannedText, false);
                        break;

                    case "signup":
                        await StartRegistration(scannedText, false);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                await OnError(ex);
            }
        }

        /// <summary>
        /// Начало регистрации аутентификатора, регистрация в HES через SSO
        /// </summary>
        public async Task StartRegistrationWorkflow(string scannedText)
        {
            try
            {
                // The payload is parsed once for its action; the registration flow re-parses it
                // for its own fields.
                string action = _qrScannerHelper.GetAction(scannedText);

                if (action == "signup")
                {
                    await StartRegistration(scannedText, false);
                    return;
                }

                // Any action other than "signup" is rejected with this localized key, which the
                // catch below turns into an error toast.
                throw new LocalizationException("Error.Registration.WrongQR");
            }
            catch (Exception ex)
            {
                await OnError(ex);
            }
        }

        /// <summary>
        /// Attempts to start the registration workflow from a link.
        /// </summary>
        /// <param name="scannedText">Raw QR/deep link payload.</param>
        /// <returns>
        /// <see langword="true"/> if the action is signup and workflow was started;
        /// <see langword="false"/> if the action is not signup or an error occurs.
        /// </returns>
        public async Task<bool> TryStartRegistrationWorkflowFromLink(string scannedText)
        {
            try
            {
                // Same check as StartRegistrationWorkflow, but registration is started with the
                // flag true, so its page becomes the new navigation root.
                var action = _qrScannerHelper.GetAction(scannedText);

                if (action != "signup")
                {
                    throw new LocalizationException("Error.Registration.WrongQR");
                }

                await StartRegistration(scannedText, true);
                return true;
            }
            catch (Exception ex)
            {
                await OnError(ex);
                // False covers both a non-signup action and any failure inside StartRegistration;
                // in either case the error toast has already been shown by OnError.
                return false;
            }
        }

        /// <summary>
        /// Method that opens page with specified QR Code action from another app
        /// </summary>
        public async Task StartWorkflowFromLink(string scannedText)
        {
            try
            {
                _log.LogInformation("Start workflow from link");

                string action = _qrScannerHelper.GetAction(scannedText);

                // Records the parsed action in App Center analytics before dispatch; a null action
                // is recorded as an empty string.
                Analytics.TrackEvent("On URL scanned invoked", new Dictionary<string, string>
                {
                    { "action", action ?? "" }
                });

                // Unlike StartWorkflow, every flow here gets true, so its page replaces the root,
                // and this is the only dispatcher that handles "nfc-u".
                switch (action)
                {
                    case "signup": // Register
                        await StartRegistration(scannedText, true);
                        break;

                    case "signin": // SSO Auth
                        await StartSSOAuthorization(scannedText, true);
                        break;

                    case "pla": // PC Passwordless Authenticator Request
                        await StartPCPasswordlessEnrollment(scannedText, true);
                        break;

                    case "entrapla": // PC EntraId Passwordless Authenticator Request
                        await StartPCEntraIdPasswordlessEnrollment(scannedText, true);
                        break;

                    case "u": // PC Logon
                        await StartPCLogon(scannedText, true, false);
                        break;

                    case "ble-u": // PC Logon BLE
                        await StartPCLogon(scannedText, true, true);
                        break;

                    case "la": // Password Manager authenticator creating
                        await StartPCPasswordBasedAuthEnrollment(scannedText, true);
                        break;

                    case "nfc-u":
                        await StartPCLogonWithNFC(scannedText, true);
                        break;

                    default:
                        // An unknown action resets the root to AppShell rather than leaving the
                        // previous screen in place.
                        await _navigationService.SetRootPage<AppShell>();
                        break;
                }
            }
            catch (Exception ex)
            {
                await OnError(ex);
            }
        }

        public async Task StartPCAccountCreationWorkflow(string scannedText)
        {
            try
            {
                // Handles only the three enrollment actions; sign-in, unlock, signup or unknown
                // actions are ignored with no page change and no error.
                string action = _qrScannerHelper.GetAction(scannedText);

                switch (action)
                {
                    case "pla": // PC Passwordless Authenticator Request
                        await StartPCPasswordlessEnrollment(scannedText, false);
                        break;

                    case "entrapla": // PC EntraId Passwordless Authenticator Request
                        await StartPCEntraIdPasswordlessEnrollment(scannedText, false);
                        break;

                    case "la": // Password Manager authenticator creating
                        await StartPCPasswordBasedAuthEnrollment(scannedText, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                await OnError(ex);
            }
        }


        #region Start operation flows

        private async Task StartRegistration(string scannedText, bool isScannedFromCamera)
        {
            // Reads the same IS_REGISTERED flag as IsSwVaultRegistered; when it is unset or false
            // this counts as the first registration, and that result is also passed to the
            // factory.
            var isVeryFirstRegistrationOperation = !AppSettings.Get(Defines.IS_REGISTERED, false);
            if (isVeryFirstRegistrationOperation)
            {
                // This ensures that the database file is created.
                var dbContext = await _dbContextFactory.CreateDbContextAsync();
                try
                {
                    // The context exists only for this initialization; the finally disposes it
                    // even when initialization throws, and that exception then reaches the entry
                    // point's catch.
                    await DatabaseUtils.InitializeDatabaseAsync(dbContext, _log);
                }
                finally
                {
                    await dbContext.DisposeAsync();
                }
            }

            GenericOperationModel genericOperationModel;

            // Version 2 payloads carry only a request id and a URL; the legacy format carries user
            // id, vault id, OTP secret, user name, server URL and session id directly.
            if (_qrScannerHelper.IsVersion2(scannedText))
            {
                string requestId = _qrScannerHelper.GetRequestId(scannedText);
                string url = _qrScannerHelper.GetUrl(scannedText);

                genericOperationModel =
                    _genericOperationsFactory.CreateSSORegistrationModel(url, requestId, isVeryFirstRegistrationOperation, isScannedFromCamera);
            }
            else
            {
                string userId = _qrScannerHelper.GetUserId(scannedText);
                string vaultId = _qrScannerHelper.GetVaultId(scannedText);
                string secret = _qrScannerHelper.GetOtpSecret(scannedText);
                string email = _qrScannerHelper.GetUserName(scannedText);
                string hesAddress = _qrScannerHelper.GetServerUrl(scannedText);
                string sessionId = _qrScannerHelper.GetSessionId(scannedText);

                genericOperationModel =
                    _genericOperationsFactory.CreateLegacySSORegistrationModel(hesAddress, userId, sessionId, vaultId,
                                                        secret, email, isVeryFirstRegistrationOperation, isScannedFromCamera);
            }

            // True replaces the navigation root with the operation page; false pushes it, with two
            // extra false arguments to NavigateToPage.
            if (isScannedFromCamera)
            {
                await _navigationService.SetRootPage<GenericOperationPage>(genericOperationModel);
            }
            else
            {
                await _navigationService.NavigateToPage<GenericOperationPage>(genericOperationModel, false, false);
            }
        }

        private async Task StartSSOAuthorization(string scannedText, bool isScannedFromCamera)
        {
            // Both branches pick among an error, a direct or single-page operation, and a
            // selection page according to how many local accounts match the server.
            if (_qrScannerHelper.IsVersion2(scannedText))
            {
                await OnCloudSSOAuthorization(scannedText, isScannedFromCamera);
            }
            else
            {
                await OnLegacySSOAuthorization(scannedText, isScannedFromCamera);
            }
        }

        private async Task OnCloudSSOAuthorization(string scannedText, bool isScannedFromCamera)
        {
            // Assigned inside the lambda given to the error handler and read only after
            // res.Success, which is why later uses apply the null-forgiving operator.
            Fido2NetLib.AssertionOptions? assertionOptions = null;

            // The popup stays up through the network request and the account lookups; each
            // explicit branch below closes it before toasting, throwing or navigating.
            await _popUpsManager.ShowLoadingPopup();

            var requestId = _qrScannerHelper.GetRequestId(scannedText);
            var url = _qrScannerHelper.GetUrl(scannedText);

            // Passed unchanged into every model or params object built below.
            bool returnToBrowser = _qrScannerHelper.GetReturnToBrowser(scannedText);

            // The lambda returns a plain success result after storing the options; on failure res
            // carries the title, description and timeout used in the toast below, while the error
            // callback only logs.
            OperationResult res = await ErrorsHandler.HandleCloudServerOperationErrors(async () =>
            {
                assertionOptions = await _webApiRequests.GetSignInOptionsRequest(url, requestId);
                return new OperationResult(true, "", 0);
            },
            ex =>
            {
                _log.LogError(ex, "Exception while getting signin options");
            });

            if (!res.Success)
            {
                await _popUpsManager.CloseLoadingPopup();
                _toastsManager.ShowErrorToast(res.ResultTitle, res.ResultDescription, true, res.ResultDisplayTimeout);
                return;
            }

            // Local FIDO2 credentials whose RpId equals the relying party from the server options;
            // a null result from the service becomes an empty list so the count below is 0.
            var v4Credentials = await _fido2CredentialsService.GetFido2Credentials(
                c => c.RpId == assertionOptions?.RpId) ?? new List<Infrastructure.Entities.AuthenticatorFido2Credential>();

            // V3 accounts are matched to this request by host name only, case-insensitively, so
            // differences in scheme, port or path of the stored ServerUrl do not matter.
            var v4Host = new Uri(url).Host;

            var allV3Accounts = await _valvavanSSOAccountService.GetAll();
            var v3AccountsForServer = allV3Accounts
                .Where(a => string.Equals(new Uri(a.ServerUrl).Host ?? "", v4Host, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(a => a.LastLogonDateTime)
                .ToList();

            int totalV4 = v4Credentials.Count;
            int totalV3 = v3AccountsForServer.Count;
            // Example: one matching FIDO2 credential and no V3 account gives 1 and direct
            // authorization; none and one V3 account gives 1 and the migration page; one of each
            // gives 2 and the selection page.
            int totalAccounts = totalV4 + totalV3;

            if (totalAccounts == 0)
            {
                await _popUpsManager.CloseLoadingPopup();
                // The popup is closed before throwing because the exception goes straight to the
                // entry point's OnError toast.
                throw new NotRegisteredPhoneException();
            }

            await _popUpsManager.CloseLoadingPopup();

            if (totalAccounts == 1)
            {
                if (totalV4 == 1)
                {
                    // Single V4 account - direct authorization
                    var credential = v4Credentials.First();

                    // With exactly one account in total and totalV4 equal to 1, the V3 list is
                    // empty, so the lone FIDO2 credential is used without asking.
                    GenericOperationModel operationModel =
                        _genericOperationsFactory.CreateSSOAuthorizationModel(assertionOptions!, credential,
                                                                              url, requestId, returnToBrowser);

                    // Runs inline without opening GenericOperationPage; passing false makes
                    // ExecuteOperationDirectly show its own loading popup, since the one above was
                    // just closed.
                    await ExecuteOperationDirectly(operationModel, false);
                }
                else
                {
                    // Single V3 account - migration flow
                    var account = v3AccountsForServer.First();

                    // The migration model combines the chosen V3 account with the cloud options
                    // and, unlike the V4 case, is opened as a page instead of being run inline.
                    GenericOperationModel operationModel =
                        _genericOperationsFactory.CreateSSOV3ToV4MigrationModel(assertionOptions!, url, requestId,
                                                                            account, returnToBrowser);
                    if (isScannedFromCamera)
                    {
                        await _navigationService.SetRootPage<GenericOperationPage>(operationModel);
                    }
                    else
                    {
                        await _navigationService.NavigateToPage<GenericOperationPage>(operationModel, false, false);
                    }
                }
            }
            else
            {
                // Multiple accounts - selection needed
                var caller = new UnifiedSSOAccountSelectionParams(
                    v4Credentials, v3AccountsForServer, assertionOptions!, url, requestId, returnToBrowser);

                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<SSOAccountSelectionPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<SSOAccountSelectionPage>(caller);
                }
            }
        }

        private async Task OnLegacySSOAuthorization(string scannedText, bool isScannedFromCamera)
        {
            // Legacy payloads identify the request by session id and the server by its URL string.
            var sessionId = _qrScannerHelper.GetSessionId(scannedText);
            var url = _qrScannerHelper.GetServerUrl(scannedText);

            // Includes migrated accounts and matches by exact ServerUrl string equality, unlike
            // the cloud flow, which uses GetAll and a case-insensitive host comparison.
            var allV3Accounts = await _valvavanSSOAccountService.GetAllIncludingMigrated();
            var v3AccountsForServer = allV3Accounts.Where(x => x.ServerUrl == url).ToList();

            // No match shows a toast and returns, rather than throwing NotRegisteredPhoneException
            // as the cloud flow does.
            if (v3AccountsForServer.Count == 0)
            {
                await _toastsManager.ShowErrorToastAsync(LocalizedResources.Instance["Toast.Error.Authorization"] ?? "");
                return;
            }

            if (v3AccountsForServer.Count == 1)
            {
                var operationModel =
                    _genericOperationsFactory.CreateLegacySSOAuthModel(sessionId, v3AccountsForServer[0]);

                // A single legacy account is authorized inline with its own loading popup, without
                // any page change.
                await ExecuteOperationDirectly(operationModel, false);
            }
            else if (v3AccountsForServer.Count > 1)
            {
                // The session id travels with the account list so that the account picked on the
                // selection page can be authorized for this same request.
                var caller = new LegacySSOAccountSelectionParams(v3AccountsForServer, sessionId);

                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<SSOAccountSelectionPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<SSOAccountSelectionPage>(caller);
                }
            }
        }

        private async Task StartPCPasswordlessEnrollment(string scannedText, bool isScannedFromCamera)
        {
            // Enrollment requires a completed registration; the exception goes to the entry
            // point's OnError like every other failure here.
            if (IsSwVaultRegistered() == false)
            {
                // So that authenticator will exit registration page
                throw new NotRegisteredPhoneException();
            }

            var workstationId = _qrScannerHelper.GetWorkstationId(scannedText);
            var workstationName = _qrScannerHelper.GetWorkstationName(scannedText);
            var token = _qrScannerHelper.GetToken(scannedText);
            var username = _qrScannerHelper.GetUserName(scannedText);
            var domain = _qrScannerHelper.GetDomain(scannedText);
            var fullDomain = _qrScannerHelper.GetFullDomain(scannedText);
            var serverUrl = _qrScannerHelper.GetServerUrl(scannedText);
            var workstationServerConnectionId = _qrScannerHelper.GetServerConnectionId(scannedText);

            var allServerAccounts = await _SSOAccountsService.GetAllAccountsAsync();
            // Accounts match when ServerName equals the host of the payload's server URL, compared
            // case-sensitively; zero matches is treated as an unregistered phone.
            var serverAccounts = allServerAccounts.Where(a => a.ServerName == new Uri(serverUrl).Host).ToList();
            if (serverAccounts.Count == 0)
            {
                _log.LogInformation($"No available SSO accounts to connect to server with address {serverUrl}");
                throw new NotRegisteredPhoneException();
            }

            // isAlreadyExist is the inverse of the uniqueness check over user name, domain,
            // workstation and server, and is passed unchanged to the model or the linking params.
            var areUnique = await _vscAuthCredentialsService.AreCredentialsUnique(username, domain, workstationId, serverUrl);
            var isAlreadyExist = !areUnique;

            if (serverAccounts.Count == 1)
            {
                // One matching account goes straight to the enrollment operation page, with no
                // account choice shown.
                var genericOperationModel =
                    _genericOperationsFactory.CreatePCPasswordlessAuthEnrollModel(serverAccounts.First(),
                                                                                  workstationId, workstationName, token,
                                                                                  username, domain, fullDomain,
                                                                                  isAlreadyExist, serverUrl,
                                                                                  workstationServerConnectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<GenericOperationPage>(genericOperationModel);
                }
                else
                {
                    await _navigationService.NavigateToPage<GenericOperationPage>(genericOperationModel);
                }
            }
            else if (serverAccounts.Count > 1)
            {
                // Several matching accounts open the linking page, carrying every workstation
                // field so the enrollment can be built once an account is picked.
                var caller = new SSOAccountLinkingToWorkstationParams(serverAccounts, workstationId, workstationName, token,
                                                                        username, domain, fullDomain, isAlreadyExist,
                                                                        serverUrl, workstationServerConnectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
            }
        }

        private async Task StartPCEntraIdPasswordlessEnrollment(string scannedText, bool isScannedFromCamera)
        {
            // Mirrors StartPCPasswordlessEnrollment but reads no full domain and checks uniqueness
            // with AreCredentialsUniqueEntraId, which takes no domain.
            if (IsSwVaultRegistered() == false)
            {
                // So that authenticator will exit registration page
                throw new NotRegisteredPhoneException();
            }

            var workstationId = _qrScannerHelper.GetWorkstationId(scannedText);
            var workstationName = _qrScannerHelper.GetWorkstationName(scannedText);
            var token = _qrScannerHelper.GetToken(scannedText);
            var username = _qrScannerHelper.GetUserName(scannedText);
            var domain = _qrScannerHelper.GetDomain(scannedText);
            var serverUrl = _qrScannerHelper.GetServerUrl(scannedText);
            var workstationServerConnectionId = _qrScannerHelper.GetServerConnectionId(scannedText);

            var allServerAccounts = await _SSOAccountsService.GetAllAccountsAsync();
            var serverAccounts = allServerAccounts.Where(a => a.ServerName == new Uri(serverUrl).Host).ToList();
            if (serverAccounts.Count == 0)
            {
                _log.LogInformation($"No available SSO accounts to connect to server with address {serverUrl}");
                throw new NotRegisteredPhoneException();
            }

            var areUnique = await _vscAuthCredentialsService.AreCredentialsUniqueEntraId(username, workstationId, serverUrl);
            var isAlreadyExist = !areUnique;

            if (serverAccounts.Count == 1)
            {
                var genericOperationModel =
                    _genericOperationsFactory.CreatePCEntraIdPasswordlessAuthEnrollModel(serverAccounts.First(),
                                                                                         workstationId, workstationName, token,
                                                                                         username, domain, isAlreadyExist, serverUrl,
                                                                                         workstationServerConnectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<GenericOperationPage>(genericOperationModel);
                }
                else
                {
                    await _navigationService.NavigateToPage<GenericOperationPage>(genericOperationModel);
                }
            }
            else if (serverAccounts.Count > 1)
            {
                // The EntraId params type is opened on the same SSOAccountLinkingToWorkstationPage
                // as the other passwordless variant.
                var caller = new SSOAccountLinkingToEntraIdWorkstationParams(serverAccounts, workstationId, workstationName, token,
                                                                             username, domain, isAlreadyExist,
                                                                             serverUrl, workstationServerConnectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
            }
        }


        private async Task StartPCLogon(string scannedText, bool isScannedFromCamera, bool isBle)
        {
            // Unlock also requires a completed registration; the check runs before any payload
            // field is read.
            if (IsSwVaultRegistered() == false)
            {
                // So that authenticator will exit registration page
                throw new NotRegisteredPhoneException();
            }

            // Variables declaration
            string? serverUrl = null;
            // serverUrl and the connection id stay null on the BLE path, and the null serverUrl is
            // then passed to GetAllSharedCredentials.
            string? workstationServerConnectionId = null;
            List<PCUnlockParams> assignedAccountParams;

            // Loaded once and searched by workstation id in both branches below.
            var allWorkstationAccounts = await _workstationAccountsService.GetAllWorkstationAccounts();

            var workstationId = _qrScannerHelper.GetWorkstationId(scannedText);
            var workstationName = _qrScannerHelper.GetWorkstationName(scannedText);
            var routingId = _qrScannerHelper.GetRoutingId(scannedText);

            if (isBle)
            {
                // Bluetooth Logon - filter available workstation from the local database
                var sameWsWsAccount = allWorkstationAccounts.FirstOrDefault(w => w.WorkstationId == workstationId);
                // Over BLE only credentials already assigned to this workstation in local data are
                // offered, with no connection id; an unknown workstation yields an empty list.
                assignedAccountParams = sameWsWsAccount?.AssignedCredentials
                    .Select(c => new PCUnlockParams(workstationId, workstationName, c, isBle, null, routingId))
                    .ToList() ?? new List<PCUnlockParams>();
            }
            else
            {
                // Server Logon - filter workstations, they should be on the same server and available at the same time
                serverUrl = _qrScannerHelper.GetServerUrl(scannedText);
                workstationServerConnectionId = _qrScannerHelper.GetServerConnectionId(scannedText);

                // The payload's server host must match at least one local SSO account; otherwise a
                // login or default page is swapped for AppShell before the not-registered error is
                // raised.
                var serverName = new Uri(serverUrl).Host;
                var allServerAccounts = await _SSOAccountsService.GetAllAccountsAsync();
                if (allServerAccounts.All(a => a.ServerName != serverName))
                {
                    await SetShellPageIfCurrentPageIsLogin();
                    _log.LogInformation($"No available SSO accounts to connect to HES with address {serverUrl}");
                    throw new NotRegisteredPhoneException();
                }

                var sameWsWsAccount = allWorkstationAccounts.FirstOrDefault(w => w.WorkstationId == workstationId);
                // Assigned credentials are narrowed to those stored for this exact server URL, and
                // each carries the server connection id.
                assignedAccountParams = sameWsWsAccount?.AssignedCredentials
                    .Where(c => c.ServerUrl == serverUrl)
                    .Select(c => new PCUnlockParams(workstationId, workstationName,
                                                    c, isBle, workstationServerConnectionId, routingId))
                    .ToList() ?? new List<PCUnlockParams>();

                // Credentials available on this server but not assigned to the workstation are
                // appended after the assigned ones, skipping any Id already listed, and are built
                // with an extra true argument. Example: assigned A and B, available B and C, so
                // only C is appended.
                var availableUnassignedCredentials = await _workstationAccountsService.GetAvailableUnassignedCredentials(serverUrl);
                var unassignedAccountParams = availableUnassignedCredentials
                    .Where(c => assignedAccountParams.All(a => a.WsCredentials.Id != c.Id))
                    .Select(c => new PCUnlockParams(workstationId, workstationName, c, isBle, workstationServerConnectionId, routingId, true))
                    .ToList();
                assignedAccountParams.AddRange(unassignedAccountParams);
            }

            // Shared credentials whose Id already appears among the selectable ones are dropped so
            // no account is listed twice; e.g. selectable A, B, C and shared C, D leave only D.
            var allSameWorkstationSharedCredentials = await _workstationAccountsService.GetAllSharedCredentials(isBle ? null : serverUrl); // Shared accounts are for all users
            var sameWsSharedCredentials = allSameWorkstationSharedCredentials.Where(sh => assignedAccountParams.All(a => a.WsCredentials.Id != sh.Id)).ToList();

            // The flag is forwarded so the routing step can decide between replacing the root and
            // pushing, and between toasting and throwing.
            await RouteUnlockFlow(assignedAccountParams, sameWsSharedCredentials, workstationId, workstationName,
                                  isBle, workstationServerConnectionId, routingId, isScannedFromCamera);
        }

        /// <summary>
        /// Chooses the unlock screen from two counts, selectable (workstation-specific) accounts
        /// and shared accounts. Zero of both is an error; exactly one usable account opens
        /// GenericOperationPage; several shared-only accounts open a popup; several selectable
        /// accounts open the selection page, with the shared list attached when there is any.
        /// </summary>
        private async Task RouteUnlockFlow(
            List<PCUnlockParams> selectableAccounts,
            List<WsBaseCredentialsModel> sharedCredentials,
            string workstationId,
            string workstationName,
            bool isBle,
            string serverConnectionId,
            string routingId,
            bool isScannedFromCamera)
        {
            var selectableAccountsCount = selectableAccounts.Count;
            var sharedAccountsCount = sharedCredentials.Count;

            // With nothing to offer, a call with the flag true returns to the shell and shows the
            // toast itself, while a call with false throws so the entry point's OnError shows the
            // same message.
            if (selectableAccountsCount == 0 && sharedAccountsCount == 0)
            {
                // View came from QR signin or other method without the list of accounts.
                string errorMessage = LocalizedResources.Instance["Toast.Error.Credentials"]!;

                if (isScannedFromCamera)
                {
                    await SetShellPageIfCurrentPageIsLogin();
                    _toastsManager.ShowErrorToast(errorMessage, "", false);
                }
                else
                {
                    throw new Exception(errorMessage);
                }
            }
            else if (selectableAccountsCount == 0 && sharedAccountsCount == 1)
            {
                // Single shared account and no workstation-specific accounts - proceed directly to unlock
                var sharedAccount = sharedCredentials.First();
                // The shared credential is wrapped in the same PCUnlockParams shape as the
                // assigned ones, so the migration check below applies to it as well.
                var pcUnlockParams = new PCUnlockParams(workstationId, workstationName, sharedAccount, isBle, serverConnectionId, routingId);
                var pcUnlockOperationModel = CreatePcUnlockOrMigrationModel(pcUnlockParams);

                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<GenericOperationPage>(pcUnlockOperationModel);
                }
                else
                {
                    await _navigationService.NavigateToPage<GenericOperationPage>(pcUnlockOperationModel);
                }
            }
            else if (selectableAccountsCount == 0 && sharedAccountsCount > 1)
            {
                // Multiple shared accounts and no workstation-specific accounts - show shared account selection
                var sharedAccountSelectionParams =
                    new SharedAccountSelectionParams(workstationId, workstationName, sharedCredentials, isBle, serverConnectionId, routingId);
                // The popup receives the flag itself and so handles navigation after the user's
                // choice.
                await _popUpsManager.ShowSharedAccountSelectionPopup(sharedAccountSelectionParams, isScannedFromCamera);
            }
            else if (selectableAccountsCount == 1 && sharedAccountsCount == 0)
            {
                // One selectable account and no shared ones: the operation model is opened with
                // its default settings.
                var pcUnlockOperationModel = CreatePcUnlockOrMigrationModel(selectableAccounts.First());

                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<GenericOperationPage>(pcUnlockOperationModel);
                }
                else
                {
                    await _navigationService.NavigateToPage<GenericOperationPage>(pcUnlockOperationModel);
                }
            }
            else if (selectableAccountsCount == 1 && sharedAccountsCount > 0)
            {
                // One selectable account plus shared ones: the model gets the shared list and the
                // availability flag, and StartImmediately is turned off, so it does not start at
                // once.
                var pcUnlockOperationModel = CreatePcUnlockOrMigrationModel(selectableAccounts.First());
                pcUnlockOperationModel.HasSharedAccountsAvailable = true;
                pcUnlockOperationModel.StartImmediately = false;
                pcUnlockOperationModel.SharedAccountsContext =
                    new SharedAccountSelectionParams(workstationId, workstationName, sharedCredentials, isBle, serverConnectionId, routingId);

                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<GenericOperationPage>(pcUnlockOperationModel);
                }
                else
                {
                    await _navigationService.NavigateToPage<GenericOperationPage>(pcUnlockOperationModel);
                }
            }
            else if (selectableAccountsCount > 1 && sharedAccountsCount == 0)
            {
                // Several selectable accounts and no shared ones: the plain list is passed to the
                // selection page.
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<WorkstationUnlockAccountSelectionPage>(selectableAccounts);
                }
                else
                {
                    await _navigationService.NavigateToPage<WorkstationUnlockAccountSelectionPage>(selectableAccounts);
                }
            }
            else if (selectableAccountsCount > 1 && sharedAccountsCount > 0)
            {
                // Multiple accounts with shared account option - show combined selection
                var workstationUnlockSelectionParams =
                    new WorkstationUnlockSelectionParams(selectableAccounts,
                                                         new SharedAccountSelectionParams(workstationId, workstationName,
                                                                                          sharedCredentials, isBle, serverConnectionId, routingId));

                // Here the same page type receives a WorkstationUnlockSelectionParams wrapping
                // both lists instead of the bare list.
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<WorkstationUnlockAccountSelectionPage>(workstationUnlockSelectionParams);
                }
                else
                {
                    await _navigationService.NavigateToPage<WorkstationUnlockAccountSelectionPage>(workstationUnlockSelectionParams);
                }
            }
        }

        private async Task StartPCPasswordBasedAuthEnrollment(string scannedText, bool isScannedFromCamera)
        {
            // Same registration requirement as the other enrollment flows.
            if (IsSwVaultRegistered() == false)
            {
                // So that authenticator will exit registration page
                throw new NotRegisteredPhoneException();
            }

            var workstationId = _qrScannerHelper.GetWorkstationId(scannedText);
            var workstationName = _qrScannerHelper.GetWorkstationName(scannedText);
            var username = _qrScannerHelper.GetUserName(scannedText);
            var domain = _qrScannerHelper.GetDomain(scannedText);
            var accountType = _qrScannerHelper.GetAccountType(scannedText);
            var serverUrl = _qrScannerHelper.GetServerUrl(scannedText);
            var connectionId = _qrScannerHelper.GetServerConnectionId(scannedText);

            var allServerAccounts = await _SSOAccountsService.GetAllAccountsAsync();
            // Accounts are matched by host as in the passwordless enrollments, but no uniqueness
            // check is made for this credential type.
            var serverAccounts = allServerAccounts.Where(a => a.ServerName == new Uri(serverUrl).Host).ToList();
            if (serverAccounts.Count == 0)
            {
                _log.LogInformation($"No available SSO accounts to connect to HES with address {serverUrl}");
                throw new NotRegisteredPhoneException();
            }

            if (serverAccounts.Count == 1)
            {
                // With one account, CreateNewPACredentialsPage is opened with plain params instead
                // of a factory-built operation model.
                var caller = new PCPasswordAuthEnrollParams(serverAccounts.First(),
                                                            workstationId, workstationName, username,
                                                            domain, accountType, serverUrl, connectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<CreateNewPACredentialsPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<CreateNewPACredentialsPage>(caller);
                }
            }
            else if (serverAccounts.Count > 1)
            {
                // Several accounts open the shared linking page, with a params type that carries
                // the account type instead of a token.
                var caller = new SSOAccountLinkingToWorkstationPCParams(serverAccounts, workstationId, workstationName, username,
                                                                        domain, accountType, serverUrl, connectionId);
                if (isScannedFromCamera)
                {
                    await _navigationService.SetRootPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
                else
                {
                    await _navigationService.NavigateToPage<SSOAccountLinkingToWorkstationPage>(caller);
                }
            }
        }

        private async Task StartPCLogonWithNFC(string scannedText, bool isOpenedFromLink)
        {
            // Unregistered phones fall through to the else branch and throw
            // NotRegisteredPhoneException.
            if (IsSwVaultRegistered())
            {
                string workstationId = _qrScannerHelper.GetWorkstationId(scannedText);

                // Only local data is used: the first workstation record whose id matches the
                // payload.
                var matchingWorkstation = (await _workstationAccountsService.GetAllWorkstationAccounts())
                                      .FirstOrDefault(w => w.WorkstationId == workstationId);

                // Only the workstation's assigned credentials are offered, built with the BLE flag
                // true, no connection or routing id, and the stored DesktopName as the workstation
                // name.
                List<PCUnlockParams>? selectablePCUnlockParams =
                    matchingWorkstation?.AssignedCredentials.Select(c => new PCUnlockParams(workstationId, matchingWorkstation.DesktopName, c, true, null, null))
                                        .ToList();

                // A workstation not found (null list) or one without credentials is an error; a
                // login or default page is replaced by AppShell first and the thrown message
                // reaches OnError.
                if (selectablePCUnlockParams?.Count == 0 || selectablePCUnlockParams is null)
                {
                    await SetShellPageIfCurrentPageIsLogin();

                    string errorMessage = LocalizedResources.Instance["Toast.Error.Credentials"] ?? "";
                    throw new Exception(errorMessage);
                }

                if (selectablePCUnlockParams.Count == 1)
                {
                    var pcUnlockOperationModel = CreatePcUnlockOrMigrationModel(selectablePCUnlockParams.First());

                    // isOpenedFromLink plays the role of the flag in the other flows: true
                    // replaces the root, false pushes.
                    if (isOpenedFromLink)
                    {
                        await _navigationService.SetRootPage<GenericOperationPage>(pcUnlockOperationModel);
                    }
                    else
                    {
                        await _navigationService.NavigateToPage<GenericOperationPage>(pcUnlockOperationModel);
                    }
                }
                else if (selectablePCUnlockParams.Count > 1)
                {
                    if (isOpenedFromLink)
                    {
                        await _navigationService.SetRootPage<WorkstationUnlockAccountSelectionPage>(selectablePCUnlockParams);
                    }
                    else
                    {
                        await _navigationService.NavigateToPage<WorkstationUnlockAccountSelectionPage>(selectablePCUnlockParams);
                    }
                }
            }
            else
            {
                throw new NotRegisteredPhoneException();
            }
        }

        #endregion


        #region QR-Based Authorization

        /// <summary>
        /// Workstation-specific unlock
        /// </summary>
        public async Task StartWsSpecificUnlockWorkflow(string scannedText,
                                                        WsBaseCredentialsModel specificAccount,
                                                        string workstationId,
                                                        string workstationName)
        {
            try
            {
                // Validates that the rescanned code fits the account already chosen before
                // building anything; each failure throws and is shown by OnError below.
                if (specificAccount == null)
                {
                    throw new ArgumentNullException(nameof(specificAccount));
                }

                string action = _qrScannerHelper.GetAction(scannedText);
                // Only the two unlock actions are accepted; "ble-u" also switches off the server
                // checks further down.
                bool isBle = action == "ble-u";

                if (action != "u" && action != "ble-u")
                {
                    _log.LogWarning($"Invalid QR code action for workstation unlock: {action}");
                    throw new LocalizationException("Toast.Error.InvalidWorkstationQRCode");
                }

                string scannedWorkstationId = _qrScannerHelper.GetWorkstationId(scannedText);

                // A code without a workstation id is rejected before it is compared with the
                // expected workstation.
                if (string.IsNullOrEmpty(scannedWorkstationId))
                {
                    _log.LogWarning("Scanned QR code does not contain workstation ID");
                    throw new LocalizationException("Toast.Error.InvalidWorkstationQRCode");
                }

                // The comparison ignores case and is skipped when the caller passes an empty
                // workstationId, in which case the scanned id is used as it stands.
                if (!string.IsNullOrEmpty(workstationId) &&
                    !workstationId.Equals(scannedWorkstationId, StringComparison.OrdinalIgnoreCase))
                {
                    _log.LogWarning($"Workstation ID mismatch. Expected: {workstationId}, Scanned: {scannedWorkstationId}");

                    // Falls back to the generic scan text if the wrong-workstation text is
                    // missing; the template's placeholder receives the expected workstation name.
                    string wrongWorkstationTemplate = LocalizedResources.Instance["Toast.Error.WrongWorkstation"]
                                    ?? LocalizedResources.Instance["Toast.Error.ScanQr"];
                    string errorMessage = string.Format(wrongWorkstationTemplate!, workstationName);
                    throw new Exception(errorMessage);
                }

                string? workstationServerConnectionId = null;
                // Server checks apply only to non-BLE codes: a server URL that differs from the
                // account's (ignoring case, skipped when either is empty) is rejected, then the
                // host must match a local SSO account.
                if (!isBle)
                {
                    var scannedServerUrl = _qrScannerHelper.GetServerUrl(scannedText);
                    workstationServerConnectionId = _qrScannerHelper.GetServerConnectionId(scannedText);

                    if (!string.IsNullOrEmpty(scannedServerUrl) &&
                        !string.IsNullOrEmpty(specificAccount.ServerUrl) &&
                        !specificAccount.ServerUrl.Equals(scannedServerUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        _log.LogWarning($"Server URL mismatch. Expected: {specificAccount.ServerUrl}, Scanned: {scannedServerUrl}");
                        throw new LocalizationException("Toast.Error.WrongServer");
                    }

                    var serverName = new Uri(scannedServerUrl).Host;
                    var allServerAccounts = await _SSOAccountsService.GetAllAccountsAsync();
                    if (allServerAccounts.All(a => a.ServerName != serverName))
                    {
                        _log.LogInformation($"No available SSO accounts to connect to HES with address {scannedServerUrl}");
                        throw new NotRegisteredPhoneException();
                    }
                }

                // The routing id is read for both BLE and server codes.
                var routingId = _qrScannerHelper.GetRoutingId(scannedText);

                _log.LogInformation($"Starting workstation-specific unlock for: {workstationName} (User: {specificAccount.DisplayLogin})");

                // The scanned workstation id is used, together with the caller's name and the
                // chosen account, so no account list is built.
                var pcUnlockParams = new PCUnlockParams(scannedWorkstationId, workstationName, specificAccount,
                                                        isBle, workstationServerConnectionId, routingId);

                var operationModel = CreatePcUnlockOrMigrationModel(pcUnlockParams);

                // Always pushes the page rather than replacing the root, however the code was
                // scanned.
                await _navigationService.NavigateToPage<GenericOperationPage>(operationModel);
            }
            catch (Exception ex)
            {
                await OnError(ex);
            }
        }

        #endregion


        #region OperationModel creation

        /// <summary>
        /// Determines if the given PCUnlockParams requires BLE->NFC migration
        /// </summary>
        private static bool NeedsMigrationForPcUnlock(PCUnlockParams pcUnlockParams)
        {
            // True only for a new server connection flow that is not BLE-only, where the
            // credential has a V3 SSO account id but no V4 one. Example: V3 id set, V4 id empty,
            // new flow, not BLE-only gives migration; a non-empty V4 id gives a plain unlock.
            return pcUnlockParams.IsNewServerConnectionFlow &&
                   !pcUnlockParams.IsOnlyBleUnlock &&
                   !string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V3SSOAccountId) &&
                   string.IsNullOrEmpty(pcUnlockParams.WsCredentials.V4SSOAccountId);
        }

        private GenericOperationModel CreatePcUnlockOrMigrationModel(PCUnlockParams pcUnlockParams)
        {
            // Every unlock path above, including the shared, NFC and workstation-specific ones,
            // goes through here, so they all get the same migration decision.
            if (NeedsMigrationForPcUnlock(pcUnlockParams))
            {
                return _genericOperationsFactory.CreateSSOV3ToV4MigrationForPcUnlockModel(pcUnlockParams);
            }

            return _genericOperationsFactory.CreatePCUnlockModel(pcUnlockParams);
        }

        #endregion


        #region OperationModel executing

        /// <summary>
        /// Executes an operation model directly without navigating to GenericOperationPage.
        /// Used for authentication operations where no account selection/input is needed.
        /// </summary>
        private async Task ExecuteOperationDirectly(GenericOperationModel operationModel, bool loadingPopupAlreadyShown = false)
        {
            try
            {
                // Callers in this class pass false, so the method shows its own loading popup.
                if (!loadingPopupAlreadyShown)
                {
                    await _popUpsManager.ShowLoadingPopup();
                }

                // The model's operation runs inline; its result decides which follow-up task and
                // toast run.
                OperationResult result = await operationModel.OperationTask();

                if (result.Success)
                {
                    // OnSuccessTask runs before the toast, so a failure in it is handled by the
                    // generic exception catch below instead.
                    await operationModel.OnSuccessTask();

                    // The success toast shows the description when there is one, otherwise the
                    // title.
                    if (string.IsNullOrEmpty(result.ResultDescription))
                        _toastsManager.ShowSuccessToast(result.ResultTitle, result.ResultDisplayTimeout);
                    else
                        _toastsManager.ShowSuccessToast(result.ResultDescription, result.ResultDisplayTimeout);
                }
                else
                {
                    // OnErrorTask is optional and runs before the error toast.
                    if (operationModel.OnErrorTask != null)
                        await operationModel.OnErrorTask();

                    _toastsManager.ShowErrorToast(result.ResultTitle, result.ResultDescription, true, result.ResultDisplayTimeout);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged: no toast is shown and OnErrorTask is not called.
                _log.LogInformation("Generic operation was canceled");
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception on execution of generic operation");

                if (operationModel.OnErrorTask != null)
                    await operationModel.OnErrorTask();

                // Unexpected exceptions get the generic localized title, the exception's message
                // and a 10000 timeout, after OnErrorTask if set.
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Exception.Generic"], ex.GetExceptionMessage(), true, 10000);
            }
            finally
            {
                // The popup is closed on every exit, including when the caller said it was already
                // shown, so callers need not close it.
                await _popUpsManager.CloseLoadingPopup();
            }
        }

        #endregion


        private async Task OnError(Exception ex)
        {
            // Shared error sink of all public entry points: the exception message is both logged
            // and shown, so the messages thrown by the flows are what the user reads.
            _log?.LogError(ex.Message);
            await _toastsManager.ShowErrorToastAsync(ex.Message);
        }

        bool IsSwVaultRegistered()
        {
            // Same IS_REGISTERED flag that StartRegistration checks, defaulting to false when
            // unset; enrollment and unlock flows require it.
            return AppSettings.Get(Defines.IS_REGISTERED, false);
        }

        /// <summary>
        /// Sets shell page if login page is present.
        /// </summary>
        private async Task SetShellPageIfCurrentPageIsLogin()
        {
            // Both the current page and the modal page are checked, so a login or default page
            // shown either way is replaced by AppShell; on any other page nothing changes.
            var currentPage = AppWindow.CurrentPage;
            var currentModalPage = AppWindow.CurrentModalPage;
            if (currentPage is LoginPage || currentModalPage is LoginPage ||
                currentPage is DefaultPage || currentModalPage is DefaultPage)
            {
                await _navigationService.SetRootPage<AppShell>();
            }
        }
    }
}
