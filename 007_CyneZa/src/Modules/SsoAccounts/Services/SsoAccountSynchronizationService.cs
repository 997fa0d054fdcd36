/*
 * Checks each stored FIDO2 account against its server and syncs the local account state with the
 * result. A full run starts one verification per credential and runs them all at once. Success
 * marks an inactive account active again. A ServerActionException with code "mobile_not_found"
 * deletes the account, and "request_forbidden" marks it inactive. Each run counts its deletions in
 * a shared counter and shows one toast if any account was removed.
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

namespace CyneZa.Modules.SsoAccounts.Services;

internal class SsoAccountSynchronizationService : ISsoAccountSynchronizationService
{
    private readonly IWebApiClient _webApiClient;
    private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    private readonly INotificationService _notificationService;
    private readonly IToastsManager _toastsManager;
    private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<SsoAccountSynchronizationService> _logger;
    /// <summary>
    /// Counts deletions across the concurrent verification tasks of one synchronization run; reset
    /// at the start of each run and read once all tasks finish.
    /// </summary>
    private int _deletedAccountsCount = 0;

    public SsoAccountSynchronizationService(
        IWebApiClient webApiClient,
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        INotificationService notificationService,
        IToastsManager toastsManager,
        IDbContextFactory<ApplicationContext> dbContextFactory,
        IServiceProvider serviceProvider,
        ILogger<SsoAccountSynchronizationService> logger)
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
            // Reset before any task starts, so the toast check below only reflects deletions made
            // during this run.
            _deletedAccountsCount = 0;

            List<AuthenticatorFido2Credential> fido2Credentials = await _fido2CredentialsService.GetFido2Credentials(null);
            // ToList starts every verification at once. Each task catches its own exceptions, so
            // one failing account does not stop or fault the others.
            List<Task> verificationTasks = fido2Credentials
                .Select(account => VerifyAccountAccessInternalAsync(account.Id))
                .ToList();

            // Only after this completes is the counter final, because HandleAccountDeletionAsync
            // increments it from inside these tasks.
            await Task.WhenAll(verificationTasks);

            if (_deletedAccountsCount > 0)
            {
                _toastsManager.ShowInfoToast(LocalizedResources.Instance["Toast.SsoAccountsDeleted"], 5000);
            }

            _logger.LogInformation("Completed synchronization of all SSO accounts");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to synchronize SSO accounts");
        }
    }

    /// <summary>
    /// Same steps as VerifyAccountAccessAsync, but it never throws. Server errors go to the
    /// error-code handling and any other exception is only logged, which keeps Task.WhenAll above
    /// from faulting.
    /// </summary>
    private async Task VerifyAccountAccessInternalAsync(string accountId)
    {
        try
        {
            AuthenticatorFido2Credential? credential = await _fido2CredentialsService.GetFido2Credential(accountId);
            if (credential == null)
            {
                _logger.LogWarning($"FIDO2 credential with ID {accountId} not found");
                return;
            }

            // The credential's RpId is treated as a server name and turned into the URL used for
            // both the token and the access check.
            string serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);

            // A new token provider is resolved for each account and must be initialized with that
            // server and account before GetToken, so concurrent tasks do not share provider state.
            IAuthTokenProvider authTokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
            authTokenProvider.Initialize(serverUrl, accountId);
            string token = await authTokenProvider.GetToken();

            await _webApiClient.VerifyAccessAsync(serverUrl, token);

            // Reached only when token retrieval and the access check did not throw.
            await ReactivateAccountIfNeededAsync(accountId);
        }
        catch (ServerActionException ex)
        {
            await HandleServerActionExceptionInternalAsync(ex, accountId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error verifying access for account {accountId}");
        }
    }

    /// <summary>
    /// Public variant that lets exceptions reach the caller. It returns false only when no
    /// serverName is given and the credential is missing. Otherwise it returns true or throws. A
    /// non-empty serverName skips the credential lookup completely.
    /// </summary>
    public async Task<bool> VerifyAccountAccessAsync(string accountId, string? serverName = null)
    {
        string serverUrl;

        if (!string.IsNullOrEmpty(serverName))
        {
            serverUrl = UriUtils.GetUrlFromServerName(serverName);
        }
        else
        {
            AuthenticatorFido2Credential? credential = await _fido2CredentialsService.GetFido2Credential(accountId);
            if (credential == null)
            {
                _logger.LogWarning($"FIDO2 credential with ID {accountId} not found");
                return false;
            }
            serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
        }

        IAuthTokenProvider authTokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
        authTokenProvider.Initialize(serverUrl, accountId);
        string token = await authTokenProvider.GetToken();

        await _webApiClient.VerifyAccessAsync(serverUrl, token);

        await ReactivateAccountIfNeededAsync(accountId);

        return true;
    }

    /// <summary>
    /// Returns true for any error code, including ones that need no handling. It returns false only
    /// if handling itself throws, which the two handlers mostly prevent because they catch their
    /// own errors.
    /// </summary>
    public async Task<bool> HandleServerActionExceptionAsync(ServerActionException ex, string accountId)
    {
        try
        {
            if (ex.ErrorCode == "mobile_not_found")
            {
                await HandleAccountDeletionAsync(accountId);
                return true;
            }
            else if (ex.ErrorCode == "request_forbidden")
            {
                await HandleAccountDeactivationAsync(accountId);
                return true;
            }
            return true;
        }
        catch (Exception handlingEx)
        {
            _logger.LogError(handlingEx, $"Error handling ServerActionException for account {accountId}");
            return false;
        }
    }

    private async Task HandleServerActionExceptionInternalAsync(ServerActionException ex, string accountId)
    {
        // "mobile_not_found" removes the account entirely, while "request_forbidden" keeps it but
        // marks it inactive so a later successful check can reactivate it.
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
            _logger.LogWarning($"Unexpected error code {ex.ErrorCode} for account {accountId}");
        }
    }

    private async Task HandleAccountDeletionAsync(string accountId)
    {
        try
        {
            AuthenticatorFido2Credential? credential = await _fido2CredentialsService.GetFido2Credential(accountId);
            if (credential == null)
            {
                _logger.LogWarning($"FIDO2 credential with ID {accountId} not found for deletion");
                return;
            }

            // Read before deletion, because the credential cannot be looked up once
            // DeleteWithCleanupAsync has removed it. Falls back to the id when there is no display
            // name.
            string accountName = credential.DisplayName ?? accountId;

            await _fido2CredentialsService.DeleteWithCleanupAsync(accountId, credential.RpId);

            // The notification and the counter increment run only if the deletion did not throw.
            await _notificationService.CreateAsync("Notification.AccountDeleted", accountName);

            // Interlocked because several verification tasks can delete accounts at the same time.
            Interlocked.Increment(ref _deletedAccountsCount);

            _logger.LogInformation($"Deleted account {accountId} ({accountName}) due to MobileNotFound error");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error deleting account {accountId}");
        }
    }

    private async Task HandleAccountDeactivationAsync(string accountId)
    {
        try
        {
            // A fresh context from the factory for each call, because verifications run
            // concurrently and one DbContext must not be used by several operations at once.
            ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                AuthenticatorFido2Credential? credential = await dbContext.Fido2Credentials
                    .FindAsync(accountId);

                if (credential != null)
                {
                    credential.IsActive = false;
                    await dbContext.SaveChangesAsync();

                    _logger.LogInformation($"Marked FIDO2 credential {accountId} as inactive");
                }
            }
            finally
            {
                // Disposes the context even when FindAsync or SaveChangesAsync throws; the outer
                // catch then logs the error.
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error deactivating account {accountId}");
        }
    }

    private async Task ReactivateAccountIfNeededAsync(string accountId)
    {
        try
        {
            ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                AuthenticatorFido2Credential? credential = await dbContext.Fido2Credentials
                    .FindAsync(accountId);

                // Saves only when the flag actually changes, so the usual case of an already
                // active account writes nothing.
                if (credential != null && !credential.IsActive)
                {
                    credential.IsActive = true;
                    await dbContext.SaveChangesAsync();

                    _logger.LogInformation($"Reactivated FIDO2 credential {accountId} after successful API call");
                }
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error reactivating account {accountId}");
        }
    }

    /// <summary>
    /// Common method for verifying account access before unlock operations
    /// </summary>
    /// <param name="accountId">Account ID</param>
    /// <param name="serverUrl">Server URL</param>
    /// <param name="onError">Error handler</param>
    /// <param name="onServerActionException">Server action exception handler</param>
    /// <returns>Verification result</returns>
    public async Task<OperationResult> VerifyAccountBeforeUnlockAsync(
        string accountId,
        string serverUrl,
        Action<Exception>? onError,
        Func<ServerActionException, Task>? onServerActionException)
    {
        // Only the host is kept, so any scheme, port or path in serverUrl is dropped.
        // VerifyAccountAccessAsync then rebuilds a URL from this name rather than from the
        // credential's RpId.
        string serverName = new Uri(serverUrl).Host;

        OperationResult result = await ErrorsHandler.HandleCloudServerOperationErrors(
            action: async () =>
            {
                await VerifyAccountAccessAsync(accountId, serverName);
                return new OperationResult(true, null);
            },
            onError: onError,
            onServerActionException: onServerActionException);

        if (result.Success)
        {
            return new OperationResult(true, null);
        }

        // These two codes mean the server made a decision about the account, so the failed result
        // is returned unchanged.
        ServerActionException? serverActionException = result.Exception as ServerActionException;
        if (serverActionException != null)
        {
            if (serverActionException.ErrorCode == "mobile_not_found" || serverActionException.ErrorCode == "request_forbidden")
            {
                return result;
            }
        }

        // For any other failure the local active flag decides the outcome: an inactive account is
        // refused with the forbidden message, and an active one is allowed to unlock even though
        // the server check failed.
        bool isAccountActive = await _fido2CredentialsService.IsFido2AccountActiveAsync(accountId);

        if (!isAccountActive)
        {
            return new OperationResult(false, LocalizedResources.Instance["ServerException.RequestForbidden"], 5000);
        }

        return new OperationResult(true, null);
    }
}
