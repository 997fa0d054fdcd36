/*
 * Asks the server whether each locally stored FIDO2 account still has access, and updates local
 * state from the answer. Each check turns the account's RpId into a server URL, initializes a
 * token provider, and calls the verify endpoint through it. Success reactivates the account,
 * "mobile_not_found" deletes it and "request_forbidden" marks it inactive. The full sweep runs all
 * checks at once and shares _deletedAccountsCount between them to decide whether to show one
 * summary toast. The public single-account methods let callers verify on demand and send server
 * errors back for the same handling.
 */
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Modules.SSO.Services
{
    class SSOAccountSynchronizationService : ISSOAccountSynchronizationService
    {
        readonly IWebApiClient _webApiClient;
        readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        readonly INotificationService _notificationService;
        readonly IToastsManager _toastsManager;
        readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        readonly IServiceProvider _serviceProvider;
        readonly ILogger<SSOAccountSynchronizationService> _logger;
        /// <summary>
        /// Deleted-account counter for the current sweep. Concurrent tasks write to it, so it is
        /// only incremented through Interlocked, and it is reset to zero when a sweep starts;
        /// deletions triggered through HandleServerActionExceptionAsync also bump it until the next
        /// reset.
        /// </summary>
        int _deletedAccountsCount;

        public SSOAccountSynchronizationService(
            IWebApiClient webApiClient,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            INotificationService notificationService,
            IToastsManager toastsManager,
            IDbContextFactory<ApplicationContext> dbContextFactory,
            IServiceProvider serviceProvider,
            ILogger<SSOAccountSynchronizationService> logger)
        {
            _webApiClient = webApiClient;
            _fido2CredentialsService = fido2CredentialsService;
            _notificationService = notificationService;
            _toastsManager = toastsManager;
            _dbContextFactory = dbContextFactory;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public async Task SynchronizeAllAccountsAsync()
        {
            try
            {
                _logger.LogInformation("Starting synchronization of all SSO accounts");
                
                // Reset before launching the tasks so the toast check below counts only deletions
                // from this sweep.
                _deletedAccountsCount = 0;
                
                var fido2Accounts = await _fido2CredentialsService.GetFido2Credentials();
                // ToList starts every verification before anything is awaited, so the checks run
                // concurrently. With three accounts, three checks run side by side and WhenAll
                // waits for all of them.
                var verificationTasks = fido2Accounts.Select(account => VerifyAccountAccessInternalAsync(account.Id)).ToList();
                await Task.WhenAll(verificationTasks);

                // One summary toast per sweep rather than one per account: if two of five accounts
                // are deleted the count is 2 and a single toast is shown.
                if (_deletedAccountsCount > 0)
                {
                    _toastsManager.ShowInfoToast(LocalizedResources.Instance["Toast.SsoAccountsDeleted"]);
                }
                
                _logger.LogInformation("Completed synchronization of all SSO accounts");
            }
            catch (Exception ex)
            {
                // Covers failures of the initial credential listing. Per-account errors are caught
                // inside VerifyAccountAccessInternalAsync, so one account's failure does not fail
                // the others.
                _logger.LogError(ex, "Failed to synchronize SSO accounts");
            }
        }

        async Task VerifyAccountAccessInternalAsync(string accountId)
        {
            // Declared outside the try so the general catch can log the display name, falling back
            // to "n/a" when the lookup never completed.
            AuthenticatorFido2Credential? credential = null;
            try
            {
                // Each account is read again by id instead of reusing the listed object, and a
                // null result ends this account's check with only a warning.
                credential = await _fido2CredentialsService.GetFido2Credential(accountId);
                if (credential == null)
                {
                    _logger.LogWarning("FIDO2 credential with ID {AccountId} not found", accountId);
                    return;
                }

                // Initialize TokenProvider with the server URL and account ID
                var serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
                // The provider must be initialized with the URL and the account id before
                // ExecuteAuthorizedRequestAsync, which supplies the JWT for the verify call.
                var tokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
                tokenProvider.Initialize(serverUrl, accountId);
                
                await tokenProvider.ExecuteAuthorizedRequestAsync(
                    async jwt => await _webApiClient.VerifyAccessAsync(serverUrl, jwt),
                    _logger
                );

                // Successfully verified — reactivate account if it was deactivated
                await ReactivateAccountIfNeededAsync(accountId);
            }
            catch (ServerActionException serverEx)
            {
                // Maps server rejections to deletion or deactivation. Unlike the public variant,
                // it returns nothing, and unknown codes are only logged.
                await HandleServerActionExceptionInternalAsync(serverEx, accountId);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error, leaves the account's stored state
                // unchanged.
                _logger.LogError(ex, "Error verifying access for account {AccountId} ({DisplayName})", accountId, credential?.DisplayName ?? "n/a");
            }
        }

        /// <summary>
        /// Unlike the sweep version, this method catches nothing, so errors from the token provider
        /// or the verify call reach the caller. It returns false only when no server name is given
        /// and no credential is found.
        /// </summary>
        public async Task<bool> VerifyAccountAccessAsync(string accountId, string serverName = null)
        {
            string serverUrl;
            // A supplied server name takes precedence and skips the credential lookup; otherwise
            // the URL comes from the credential's RpId.
            if (!string.IsNullOrEmpty(serverName))
            {
                serverUrl = UriUtils.GetUrlFromServerName(serverName);
            }
            else
            {
                var credential = await _fido2CredentialsService.GetFido2Credential(accountId);
                if (credential == null)
                {
                    _logger.LogWarning("FIDO2 credential with ID {AccountId} not found", accountId);
                    return false;
                }
                serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
            }

            var tokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
            tokenProvider.Initialize(serverUrl, accountId);

            await tokenProvider.ExecuteAuthorizedRequestAsync(
                async jwt => await _webApiClient.VerifyAccessAsync(serverUrl, jwt),
                _logger
            );

            // Successfully verified — reactivate account if it was deactivated
            await ReactivateAccountIfNeededAsync(accountId);
            // Reached only after the verify call completed without throwing.
            return true;
        }

        /// <summary>
        /// Returns true when the error code matches either handled code, even if the delete or
        /// deactivate step then fails, because both handlers log and swallow their own exceptions.
        /// Returns false for any other code.
        /// </summary>
        public async Task<bool> HandleServerActionExceptionAsync(ServerActionException ex, string accountId)
        {
            try
            {
                // Codes are matched by exact, case-sensitive string equality.
                if (ex.ErrorCode == "mobile_not_found")
                {
                    await HandleAccountDeletionAsync(accountId);
                    return true;
                }
                
                if (ex.ErrorCode == "request_forbidden")
                {
                    await HandleAccountDeactivationAsync(accountId);
                    return true;
                }

                // For other errors, don't change account status
                return false;
            }
            catch (Exception ex2)
            {
                _logger.LogError(ex2, "Error handling ServerActionException for account {AccountId}", accountId);
                return false;
            }
        }

        async Task HandleServerActionExceptionInternalAsync(ServerActionException ex, string accountId)
        {
            if (ex.ErrorCode == "mobile_not_found")
            {
                await HandleAccountDeletionAsync(accountId);
            }
            else if (ex.ErrorCode == "request_forbidden")
            {
                await HandleAccountDeactivationAsync(accountId);
            }
            else
            {
                _logger.LogWarning("Unexpected error code {ErrorCode} for account {AccountId}", ex.ErrorCode, accountId);
            }
        }

        /// <summary>
        /// Order matters: the credential is read first to capture its RpId and display name, then
        /// deleted with cleanup, then a notification is created and the sweep counter is bumped. If
        /// the deletion throws, neither the notification nor the count happens.
        /// </summary>
        async Task HandleAccountDeletionAsync(string accountId)
        {
            try
            {
                var credential = await _fido2CredentialsService.GetFido2Credential(accountId);
                if (credential == null)
                {
                    _logger.LogWarning("FIDO2 credential with ID {AccountId} not found for deletion", accountId);
                    return;
                }

                // The notification falls back to the account id when the credential has no display
                // name.
                var accountName = credential.DisplayName ?? accountId;
                await _fido2CredentialsService.DeleteWithCleanupAsync(accountId, credential.RpId);
                await _notificationService.CreateAsync("Notification.AccountDeleted", accountName);
                Interlocked.Increment(ref _deletedAccountsCount);
                
                _logger.LogInformation("Deleted account {AccountId} ({AccountName}) due to MobileNotFound error", accountId, accountName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting account {AccountId}", accountId);
            }
        }

        async Task HandleAccountDeactivationAsync(string accountId)
        {
            try
            {
                // Uses a fresh context per call, disposed when the method ends, so concurrent
                // sweep tasks never share a context.
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                // FindAsync looks the row up by primary key, and a missing row is a silent no-op.
                var credential = await dbContext.Fido2Credentials.FindAsync(accountId);
                if (credential != null)
                {
                    credential.IsActive = false;
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation("Marked FIDO2 credential {AccountId} ({DisplayName}) as inactive", accountId, credential.DisplayName ?? "n/a");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deactivating account {AccountId}", accountId);
            }
        }

        async Task ReactivateAccountIfNeededAsync(string accountId)
        {
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var credential = await dbContext.Fido2Credentials.FindAsync(accountId);
                // Saves only when the flag actually changes, so verifying an account that is
                // already active writes nothing.
                if (credential != null && !credential.IsActive)
                {
                    credential.IsActive = true;
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation("Reactivated FIDO2 credential {AccountId} ({DisplayName}) after successful API call", accountId, credential.DisplayName ?? "n/a");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reactivating account {AccountId}", accountId);
            }
        }

        /// <summary>
        /// Runs a verification before an unlock and turns the outcome into an OperationResult. A
        /// good check gives success, a deletion or deactivation code returns the failed result, and
        /// anything else is decided by the stored active flag.
        /// </summary>
        public async Task<OperationResult> VerifyAccountBeforeUnlockAsync(
            string accountId,
            string serverUrl,
            Action<Exception> onError,
            Func<ServerActionException, Task> onServerActionException)
        {
            // serverUrl must be an absolute URI or the Uri constructor throws before any request.
            // Only the host is kept, and VerifyAccountAccessAsync rebuilds a URL from it, so any
            // port or path in serverUrl is dropped.
            var serverName = new Uri(serverUrl).Host;

            var result = await ErrorsHandler.HandleCloudServerOperationErrors(
                async () =>
                {
                    // The boolean result is ignored. Because a host is passed in, the credential
                    // lookup is skipped, and the call either completes or throws.
                    await VerifyAccountAccessAsync(accountId, serverName);
                    return new OperationResult(true, null, 0, "", null, null);
                },
                onError,
                onServerActionException);

            if (result.Success)
                return new OperationResult(true, null, 0, "", null, null);

            // MobileNotFound or RequestForbidden => account deleted/deactivated, return the failed result
            if (result.Exception is ServerActionException serverEx)
            {
                // Other server error codes fall through to the local check below.
                if (serverEx.ErrorCode == "mobile_not_found" || serverEx.ErrorCode == "request_forbidden")
                    return result;
            }

            // Check local state as fallback after connection errors
            var isActive = await _fido2CredentialsService.IsFido2AccountActiveAsync(accountId);
            // Example: if the server cannot be reached and the account was earlier marked
            // inactive, the unlock fails with the forbidden message. If the account is still
            // active locally, the unlock goes ahead as successful.
            if (!isActive)
            {
                return new OperationResult(
                    false,
                    LocalizedResources.Instance["ServerException.RequestForbidden"],
                    5000);
            }

            return new OperationResult(true, null, 0, "", null, null);
        }

    }
}
