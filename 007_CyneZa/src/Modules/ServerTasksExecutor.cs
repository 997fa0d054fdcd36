/*
 * Fetches pending tasks from a server for FIDO2-bound SSO accounts and applies them to the locally
 * stored password-based workstation credentials of those accounts. Both entry points pick
 * credentials, either every one whose RpId maps to a server URL or a single one by id, and take
 * the semaphore kept for that URL. For each credential, a token provider is initialized, the task
 * list is requested and the tasks run one after another. Each task is dispatched by type under a
 * credential-gate lease for the account, then acknowledged to the server if handling did not
 * throw. Created and deleted accounts also broadcast a CredentialsCollectionChangedMessage.
 */
using CyneZa.Accounts;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Communication.DTO;
using CyneZa.Communication.DTO.ServerTasks;
using CyneZa.Exceptions;
using CyneZa.Extensions;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Messages;
using CyneZa.Models.Workstations;
using CyneZa.ServerTasks;
using CyneZa.Sessions;
using CyneZa.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyneZa.Modules.SSO.Services;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules;

/// <summary>
/// Semaphores in _serverLocks are created on first use for each URL, with case-insensitive keys,
/// and this class never removes them, so one semaphore stays for each distinct server URL for the
/// lifetime of the instance.
/// </summary>
public class ServerTasksExecutor : IServerTasksExecutor
{
    /// <summary>
    /// Per-server lock to ensure only one task executor runs for a given server URL at a time.
    /// Prevents multiple concurrent sync tasks from racing against each other.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _serverLocks = new(StringComparer.OrdinalIgnoreCase);
    private readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
    /// <summary>
    /// Source of the FIDO2 credentials; each credential's RpId is turned into the server URL that
    /// keys the lock.
    /// </summary>
    private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
    private readonly IWebApiClient _webApiClient;
    /// <summary>
    /// Resolves an IAuthTokenProvider for each processed account, which is then initialized with
    /// that account's server URL and id.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Decrypts task payloads and passwords with the key store entry derived from the SSO account
    /// id.
    /// </summary>
    private readonly RSAKeysHelper _rsaKeysHelper;
    private readonly INotificationService _notificationService;
    /// <summary>
    /// A flow is begun at each entry point and disposed when that call ends.
    /// </summary>
    private readonly DataSessions _dataSessions;
    /// <summary>
    /// Provides a lease per SSO account around the credential changes made by each task.
    /// </summary>
    private readonly CredentialGate _credentialGate;
    private readonly ILogger<ServerTasksExecutor> _logger;

    public ServerTasksExecutor(
        IPasswordBasedWsCredentialsService passwordBasedAccountsService,
        IAuthenticatorFido2CredentialsService fido2CredentialsService,
        IWebApiClient webApiClient,
        IServiceProvider serviceProvider,
        RSAKeysHelper rsaKeysHelper,
        INotificationService notificationService,
        DataSessions dataSessions,
        CredentialGate credentialGate,
        ILogger<ServerTasksExecutor> logger)
    {
        _dataSessions = dataSessions;
        _credentialGate = credentialGate;

        _passwordBasedAccountsService = passwordBasedAccountsService;
        _fido2CredentialsService = fido2CredentialsService;
        _webApiClient = webApiClient;
        _serviceProvider = serviceProvider;
        _rsaKeysHelper = rsaKeysHelper;
        _notificationService = notificationService;
        _logger = logger;
    }

    /// <summary>
    /// Executes server tasks on all accounts belonging to the specified server.
    /// A per-server lock ensures only one task executor runs for a given server at a time,
    /// so concurrent create/sync operations cannot race against each other.
    /// </summary>
    /// <param name="serverUrl">The server URL whose accounts tasks are to be executed.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    public async Task ExecuteServerTasksForServerAsync(bool showInfoNotification, string serverUrl)
    {
        // Returns before any flow is begun or lock is taken.
        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            _logger.LogWarning("ExecuteServerTasksForServerAsync: serverUrl is empty");
            return;
        }

        // The flow lives until the method returns, so it is disposed after the finally block below
        // has released the semaphore, and it also spans the wait for the lock.
        using var flow = _dataSessions.BeginFlow();

        // GetOrAdd may run the factory more than once under contention, but only one stored
        // semaphore is returned to every caller. WaitAsync has no timeout or cancellation, so this
        // call waits as long as another run holds the server.
        var gate = _serverLocks.GetOrAdd(serverUrl, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync();
        try
        {
            // Every FIDO2 credential is loaded and filtered by comparing the URL derived from its
            // RpId with serverUrl case-insensitively, the same comparison the lock keys use.
            var credentials = await _fido2CredentialsService.GetFido2Credentials(null);
            var accountsForServer = credentials.Where(c =>
                    string.Equals(UriUtils.GetUrlFromServerName(c.RpId), serverUrl, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (accountsForServer.Count == 0)
            {
                _logger.LogInformation("ExecuteServerTasksForServerAsync: no FIDO credentials for server {ServerUrl}", serverUrl);
                return;
            }

            _logger.LogInformation("Starting server tasks for server {ServerUrl}, {Count} account(s)", serverUrl, accountsForServer.Count);

            // Accounts run one after another under the lock. ProcessCredentialServerTasksAsync
            // catches its own exceptions, so a failing account does not stop the next one.
            foreach (var account in accountsForServer)
            {
                await ProcessCredentialServerTasksAsync(showInfoNotification, account, serverUrl);
            }

            _logger.LogInformation("Finished executing server tasks for server {ServerUrl}", serverUrl);
        }
        catch (Exception ex)
        {
            // Reached mainly through failures in loading or filtering credentials, since
            // per-account processing logs its own errors.
            _logger.LogError(ex, "Error executing server tasks for server {ServerUrl}", serverUrl);
        }
        finally
        {
            // Releasing in finally keeps a failure or the early return for zero credentials from
            // leaving the server locked.
            gate.Release();
        }
    }

    /// <summary>
    /// Executes server tasks for a single account.
    /// Server URL and display name are resolved internally from the DB.
    /// Uses the same per-server lock as ExecuteServerTasksForServerAsync to prevent racing.
    /// </summary>
    /// <param name="ssoAccountId">The SSO account ID to process tasks for.</param>
    public async Task ExecuteServerTasksForSingleAccountAsync(bool showInfoNotification, string ssoAccountId)
    {
        if (string.IsNullOrEmpty(ssoAccountId))
        {
            _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: ssoAccountId is empty");
            return;
        }

        // Disposed in the outer finally, which covers every return after this point, including the
        // lookup failures below.
        var flow = _dataSessions.BeginFlow();

        try
        {
            // Resolve account from DB using the bound SSO account ID
            var credential = await _fido2CredentialsService.GetFido2Credential(ssoAccountId);
            if (credential == null)
            {
                _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: no FIDO credential for id {AccountId}", ssoAccountId);
                return;
            }

            var displayName = credential.DisplayName ?? "n/a";
            // The URL is derived from RpId exactly as in ExecuteServerTasksForServerAsync, so an
            // account processed through either entry point waits on the same semaphore.
            var serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: could not resolve server URL for account {AccountId} ({DisplayName})", ssoAccountId, displayName);
                return;
            }

            // The credential lookup runs outside the lock; only task processing is serialized with
            // other runs for this server.
            var gate = _serverLocks.GetOrAdd(serverUrl, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync();
            try
            {
                _logger.LogInformation("Starting server tasks for single account {AccountId} ({DisplayName}) on server {ServerUrl}", ssoAccountId, displayName, serverUrl);
                await ProcessCredentialServerTasksAsync(showInfoNotification, credential, serverUrl);
                _logger.LogInformation("Finished server tasks for account {AccountId} ({DisplayName})", ssoAccountId, displayName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing server tasks for account {AccountId} ({DisplayName})", ssoAccountId, displayName);
            }
            finally
            {
                gate.Release();
            }
        }
        finally
        {
            flow?.Dispose();
        }
    }

    /// <summary>
    /// Runs all pending tasks of one account in the order the server returns them. Every exception
    /// is logged here, so the method always completes normally for its callers.
    /// </summary>
    private async Task ProcessCredentialServerTasksAsync(bool showInfoNotification, AuthenticatorFido2Credential account, string serverUrl)
    {
        try
        {
            _logger.LogInformation(
                "Processing account {AccountId} ({DisplayName}) with server URL '{ServerUrl}'",
                account.Id, account.DisplayName ?? "n/a", serverUrl);

            var tokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
            // The provider is bound to this server and account before any request and is passed
            // on, so acknowledgements use the same authorization as the task fetch.
            tokenProvider.Initialize(serverUrl, account.Id);

            var tasks = await tokenProvider.ExecuteAuthorizedRequestAsync(jwt => _webApiClient.GetServerTasksRequestAsync(serverUrl, jwt), _logger);
            // A null list and an empty list both take the "no tasks" branch.
            if (tasks is { Count: > 0 })
            {
                foreach (var task in tasks)
                {
                    // A failing task is logged inside ExecuteTaskAsync and the loop goes on.
                    // Session-ended and credential-changing cancellations are rethrown there and
                    // end the loop through the catch below, abandoning the account's remaining
                    // tasks.
                    await ExecuteTaskAsync(task, serverUrl, tokenProvider, account.Id);
                }
            }
            else
            {
                _logger.LogInformation("No tasks to execute for server URL '{ServerUrl}'", serverUrl);
            }

            _logger.LogInformation(
                "Successfully processed server URL '{ServerUrl}' for account {AccountId} ({DisplayName})",
                serverUrl, account.Id, account.DisplayName ?? "n/a");
        }
        catch (OperationCanceledException oce) when (oce is DataSessionEndedException or CredentialChangingException)
        {
            // Session filter aborted the operation, or the account is being
            // re-authenticated: abandon without reporting a failure.
            _logger.LogInformation(
                "Server tasks of account {AccountId} stopped: {Reason}",
                account.Id, oce.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Error processing server URL '{ServerUrl}' for account {AccountId} ({DisplayName})",
                serverUrl, account.Id, account.DisplayName ?? "n/a");
        }
    }

    private async Task ExecuteTaskAsync(ServerTask task, string serverUrl, IAuthTokenProvider tokenProvider, string ssoAccountId)
    {
        try
        {
            // Computed for every task but used only by the two encrypted types; UpdatePassword
            // derives the same id again itself.
            var rsaKeysStoreKeyId = RSAKeysHelper.GetServerEncryptionKeyId(ssoAccountId);

            _logger.LogInformation(
                "Executing {Task} for server URL '{ServerUrl}'", task, serverUrl);

            // Credential operations must not overlap with re-authentication of
            // the same account.
            using (_credentialGate.EnterLease(ssoAccountId))
            {
                // Types are matched exactly and case-sensitively. A type not listed does nothing
                // here and still reaches the acknowledgement below.
                switch (task.Type)
                {
                    case "password_update":
                        // The password_update payload is plain JSON with only the password
                        // encrypted inside it, while sync and delete payloads are decrypted as a
                        // whole.
                        var passwordData = JsonSerializer.Deserialize<PasswordUpdateTask>(task.Data);
                        await UpdatePassword(passwordData, ssoAccountId, serverUrl);
                        break;

                    case "sync_account":
                        var syncData = DecryptAccountTaskData(task, rsaKeysStoreKeyId);
                        await SyncAccount(syncData, ssoAccountId, serverUrl);
                        break;

                    case "delete_account":
                        var deleteData = DecryptAccountTaskData(task, rsaKeysStoreKeyId);
                        await DeleteAccount(deleteData.AccountId, ssoAccountId);
                        break;
                }
            }

            // The request runs after the lease is disposed. It is skipped when handling threw, so
            // a failed task is not acknowledged.
            await tokenProvider.ExecuteAuthorizedRequestAsync(jwt => _webApiClient.AcknowledgeServerTaskRequestAsync(serverUrl, jwt, task.Id), _logger);
        }
        catch (OperationCanceledException oce) when (oce is DataSessionEndedException or CredentialChangingException)
        {
            // Rethrown so ProcessCredentialServerTasksAsync stops the remaining tasks of this
            // account instead of continuing with the next one.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures, including a failed acknowledgement, are only logged, and the next
            // task runs.
            _logger.LogError(
                ex,
                "Error executing {Task} for server URL '{ServerUrl}'", task, serverUrl);
        }
    }

    /// <summary>
    /// Decrypts the RSA-encrypted account task payload shared by both the binary and JSON formats.
    /// The data format used by the server is logged.
    /// </summary>
    private ServerAccountTaskData DecryptAccountTaskData(ServerTask task, string rsaKeysStoreKeyId)
    {
        // Decryption uses the RSA key of the task's SSO account; the format callback only logs
        // which payload format was found.
        return ServerTaskDataDecryptor.DecryptJson<ServerAccountTaskData>(
            task.Data,
            encrypted => _rsaKeysHelper.DecryptData(rsaKeysStoreKeyId, encrypted),
            format => _logger.LogInformation("{Task} data format: {Format}", task, format));
    }

    private async Task UpdatePassword(PasswordUpdateTask? task, string ssoAccountId, string serverUrl)
    {
        _logger.LogInformation("Updating password for user '" + task.UserPrincipalName + "'");

        // AccountType.None means the domain type is unsupported. The exception reaches
        // ExecuteTaskAsync, which logs it and leaves the task unacknowledged.
        var accountType = ServerDomainTypesConverter.ConvertDomainTypeToAccountType(task.DomainType);

        if (accountType == AccountType.None)
        {
            throw new NotSupportedException($"Unsupported domain type '{task.DomainType}' for user '{task.UserPrincipalName}'.");
        }

        // Candidates are all stored password-based accounts, narrowed below to this SSO account.
        var allAccounts = await _passwordBasedAccountsService.GetAllAccountsAsync();

        // Account identity is the full (type, domain, name) triple: a bare user name match would
        // e.g. make a cloud-sync password update touch VPN/SSH/AD accounts that share the user name.
        var matchingAccounts = allAccounts
            .Where(a => a.V4SSOAccountId == ssoAccountId
                        && a.Type == accountType
                        && (a.Type != AccountType.Domain || a.Domain.Equals(task.DomainName, StringComparison.OrdinalIgnoreCase))
                        && a.DisplayLogin.Equals(task.UserPrincipalName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // The password is decrypted before branching, because both the create and the edit path
        // store it.
        var decKeyId = RSAKeysHelper.GetServerEncryptionKeyId(ssoAccountId);

        // EncryptedPassword is base64. Invalid text throws FormatException and aborts the task
        // like any other failure.
        var encryptedPasswordBytes = Convert.FromBase64String(task.EncryptedPassword);
        var decryptedData = _rsaKeysHelper.DecryptData(decKeyId, encryptedPasswordBytes);

        string password = Encoding.UTF8.GetString(decryptedData);

        // With no identity match, a new cloud account is created under this SSO account, using the
        // user principal name exactly as sent.
        if (matchingAccounts.Count == 0)
        {
            _logger.LogWarning($"No matching accounts found for user '{task.UserPrincipalName}' and SSO account ID '{ssoAccountId}'");

            // create new account
            var newAccount = new PasswordBasedWsCredentialsModel
            {
                UserName = task.UserPrincipalName,
                Password = password,
                Type = accountType,
                Domain = task.DomainName,
                ServerUrl = serverUrl,
                IsCloudServer = true,
                V4SSOAccountId = ssoAccountId,
            };

            var savedAccount = await _passwordBasedAccountsService.CreateAccountAsync(newAccount);

            await _notificationService.CreateAsync("Notification.AccountCreatedFromServer", task.UserPrincipalName);
            // Only the create path broadcasts the collection change; edits in the else branch only
            // raise notifications.
            WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
            _logger.LogInformation("Credentials collection changed message was sent");

            _logger.LogInformation($"Created new account from server with ID '{savedAccount.Id}' for user '{task.UserPrincipalName}'");
        }
        else
        {
            _logger.LogInformation($"Found {matchingAccounts.Count} matching account(s) for user '{task.UserPrincipalName}'");

            // Every match is updated, so several stored accounts with the same identity all
            // receive the password, each with its own notification.
            foreach (var account in matchingAccounts)
            {
                var savedAccount = account;
                savedAccount.Password = password;
                savedAccount.UserName = task.UserPrincipalName;

                await _passwordBasedAccountsService.EditAccountAsync(savedAccount);

                await _notificationService.CreateAsync("Notification.PasswordUpdatedFromServer", savedAccount.UserName);
                _logger.LogInformation("Password updated for user '" + savedAccount.UserName + "'");
            }
        }
    }

    /// <summary>
    /// Creates a new password-based account or updates the password of an existing one
    /// from a server "sync_account" push. Matching is performed on the server account id
    /// first and on the normalized login (type + domain + user name) as a fallback.
    /// </summary>
    private async Task SyncAccount(ServerAccountTaskData? task, string ssoAccountId, string serverUrl)
    {
        _logger.LogInformation($"Syncing account for login '{task.Login}' (type {task.LoginType})");

        var accountType = ServerDomainTypesConverter.ConvertLoginTypeToAccountType(task.LoginType);

        if (accountType == AccountType.None)
        {
            throw new NotSupportedException($"Unsupported login type '{task.LoginType}' for login '{task.Login}'.");
        }

        // The login is split once, because both the new account and the edited accounts store user
        // name and domain separately.
        var (userName, domain) = ParseFormattedLogin(task.Login, accountType);

        var allAccounts = await _passwordBasedAccountsService.GetAllAccountsAsync();
        // Only accounts of this SSO account are candidates. The login fallback compares against
        // the full task.Login, not the split userName. matchedBy is used only in the log below.
        var (matchingAccounts, matchedBy) = SyncAccountMatcher.Find(
            allAccounts.Where(a => a.V4SSOAccountId == ssoAccountId),
            task.AccountId,
            a => a.ServerAccountId,
            a => PasswordBasedAccountIdentity.IsSame(a.Type, a.Domain, a.UserName, accountType, domain, task.Login));

        if (matchingAccounts.Count == 0)
        {
            _logger.LogWarning($"No matching accounts found for login '{task.Login}' and SSO account ID '{ssoAccountId}'");

            var newAccount = new PasswordBasedWsCredentialsModel
            {
                UserName = userName,
                Password = task.Password ?? string.Empty,
                Type = accountType,
                Domain = domain,
                ServerUrl = serverUrl,
                IsCloudServer = true,
                V4SSOAccountId = ssoAccountId,
                ServerAccountId = task.AccountId,
            };

            var savedAccount = await _passwordBasedAccountsService.CreateAccountAsync(newAccount);

            await _notificationService.CreateAsync("Notification.AccountCreatedFromServer", savedAccount.DisplayLogin);
            WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
            _logger.LogInformation("Credentials collection changed message was sent");

            _logger.LogInformation($"Created new account from server with ID '{savedAccount.Id}' for login '{task.Login}'");
        }
        else
        {
            _logger.LogInformation($"Found {matchingAccounts.Count} matching account(s) by {matchedBy} for login '{task.Login}'");

            // Edits here raise per-account notifications but no
            // CredentialsCollectionChangedMessage.
            foreach (var account in matchingAccounts)
            {
                var savedAccount = account;
                // The stored login fields are captured before being overwritten, so they can be
                // restored if the new login conflicts; the user name is kept with its prefix
                // stripped.
                var storedUserName = AccountLogin.WithoutPrefix(savedAccount.UserName);
                var storedType = savedAccount.Type;
                var storedDomain = savedAccount.Domain;
                savedAccount.Password = task.Password;
                savedAccount.UserName = userName;
                savedAccount.Type = accountType;
                // Non-Domain types parse to a null domain, so the stored domain is kept rather
                // than cleared.
                savedAccount.Domain = domain ?? storedDomain;
                // Writing the server id lets later sync_account and delete_account tasks match
                // this account by id.
                savedAccount.ServerAccountId = task.AccountId;

                PasswordBasedWsCredentialsModel editedAccount;
                try
                {
                    // On a login conflict, only the login fields are restored. The new password
                    // and server id stay, and the edit is retried once; a second failure
                    // propagates and the task is not acknowledged.
                    editedAccount = await _passwordBasedAccountsService.EditAccountAsync(savedAccount);
                }
                // The login may be taken on this workstation by an unrelated account;
                // the login change is skipped, the account keeps its local login.
                catch (AccountAlreadyExistsException)
                {
                    _logger.LogWarning($"Login '{task.Login}' is taken on the workstation of account '{savedAccount.Id}'; the account keeps its login");
                    savedAccount.UserName = storedUserName;
                    savedAccount.Type = storedType;
                    savedAccount.Domain = storedDomain;
                    editedAccount = await _passwordBasedAccountsService.EditAccountAsync(savedAccount);
                }

                // Uses the login returned by the edit, which is the one actually saved, whether
                // the new login or the restored one.
                await _notificationService.CreateAsync("Notification.PasswordUpdatedFromServer", editedAccount.DisplayLogin);
                _logger.LogInformation("Password updated for login '" + task.Login + "'");
            }

        }
    }

    /// <summary>
    /// Deletes local password-based accounts matching the server account id of a
    /// "delete_account" push. Accounts without a known server account id are never
    /// deleted - an empty match would otherwise be ambiguous.
    /// </summary>
    private async Task DeleteAccount(string serverAccountId, string ssoAccountId)
    {
        // Returns normally, so ExecuteTaskAsync still acknowledges a delete task without an id.
        if (string.IsNullOrWhiteSpace(serverAccountId))
        {
            _logger.LogWarning("Delete account task has no account id; nothing to delete");
            return;
        }

        _logger.LogInformation($"Deleting account with server account id '{serverAccountId}' for SSO account '{ssoAccountId}'");

        var allAccounts = await _passwordBasedAccountsService.GetAllAccountsAsync();
        // Matching requires the same SSO account and a case-insensitive equal server account id,
        // so accounts without a stored id never match.
        var serverAccounts = allAccounts
            .Where(a => a.V4SSOAccountId == ssoAccountId
                        && string.Equals(a.ServerAccountId, serverAccountId, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // No message is sent when nothing is deleted, and the task is still acknowledged.
        if (serverAccounts.Count == 0)
        {
            _logger.LogInformation($"No local account matches server account id '{serverAccountId}'; nothing to delete");
            return;
        }

        foreach (var account in serverAccounts)
        {
            await _passwordBasedAccountsService.DeleteAccountAsync(account);

            await _notificationService.CreateAsync("Notification.AccountDeletedFromServer", account.DisplayLogin);
            _logger.LogInformation($"Deleted account '{account.DisplayLogin}' (ID: {account.Id}) requested by server");
        }

        // One collection change message is sent per task, after all matching accounts are deleted.
        WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
        _logger.LogInformation("Credentials collection changed message was sent");
    }

    /// <summary>
    /// Splits a server-provided login into its user name and optional domain components
    /// based on the login type ("DOMAIN\\user", "user@domain", or a plain user name).
    /// </summary>
    private static (string UserName, string Domain) ParseFormattedLogin(string login, AccountType accountType)
    {
        // Domain logins give the prefix as the domain. Local, Microsoft and AzureAD logins drop
        // the prefix and give no domain. Any other type keeps the login unchanged, turning null
        // into an empty string. The null domain lets SyncAccount keep an existing stored domain.
        return accountType switch
        {
            AccountType.Domain => (AccountLogin.WithoutPrefix(login), AccountLogin.Prefix(login)),
            AccountType.Local or AccountType.Microsoft or AccountType.AzureAD => (AccountLogin.WithoutPrefix(login), null),
            _ => (login ?? string.Empty, null),
        };
    }
}
