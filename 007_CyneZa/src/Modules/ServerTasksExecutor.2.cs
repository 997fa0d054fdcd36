/*
 * Fetches pending server tasks for the locally stored FIDO2 SSO credentials and applies them to
 * the local store of password-based workstation credentials, acknowledging each task that
 * completes. Both public entry points resolve a server URL, take that URL's semaphore from
 * _serverLocks, and pass each credential to ProcessCredentialServerTasksAsync, so all work for one
 * server runs one caller at a time. For each credential, an IAuthTokenProvider is initialized with
 * the server and account id, then used to fetch the task list and to acknowledge each task.
 * ExecuteTaskAsync dispatches on the task type to UpdatePassword, SyncAccount or DeleteAccount,
 * decrypting payloads with the RSA key built from the account id. Exceptions are caught and logged
 * at the task, account and entry-point levels, so one failing task or account does not stop the
 * others.
 */
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Communication.DTO;
using CyneZa.Communication.DTO.ServerTasks;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Messages;
using CyneZa.Models.Workstations;
using CyneZa.Utils;
using CyneZa.Modules.SSO.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Modules
{
    public class ServerTasksExecutor : IServerTasksExecutor
    {
        /// <summary>
        /// ParseFormattedLogin splits at the first occurrence of either character, so backslash and
        /// forward slash are treated the same.
        /// </summary>
        private static readonly char[] LoginSeparators = new[] { '\\', '/' };

        private readonly IPasswordBasedWsCredentialsService _passwordBasedAccountsService;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IWebApiClient _webApiClient;
        /// <summary>
        /// Used only to resolve an IAuthTokenProvider for each processed account, which is then
        /// bound to that account's id and server.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly RSAKeysHelper _rsaKeysHelper;
        private readonly INotificationService _notificationService;
        private readonly ILogger<ServerTasksExecutor> _logger;

        // Serializes task execution per server so the same batch can't be processed
        // twice when multiple callers fire concurrently. Locks are never removed.
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _serverLocks = new(StringComparer.OrdinalIgnoreCase);

        public ServerTasksExecutor(
            IPasswordBasedWsCredentialsService passwordBasedAccountsService,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IWebApiClient webApiClient,
            IServiceProvider serviceProvider,
            RSAKeysHelper rsaKeysHelper,
            INotificationService notificationService,
            ILogger<ServerTasksExecutor> logger)
        {
            _passwordBasedAccountsService = passwordBasedAccountsService;
            _fido2CredentialsService = fido2CredentialsService;
            _webApiClient = webApiClient;
            _serviceProvider = serviceProvider;
            _rsaKeysHelper = rsaKeysHelper;
            _notificationService = notificationService;
            _logger = logger;
        }

        /// <summary>
        /// Processes every FIDO2 credential whose RpId resolves to serverUrl. A blank URL returns
        /// before any lock is taken, and exceptions are logged rather than rethrown to the caller.
        /// </summary>
        public async Task ExecuteServerTasksForServerAsync(bool showInfoNotification, string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                _logger.LogWarning("ExecuteServerTasksForServerAsync: serverUrl is empty");
                return;
            }

            var gate = _serverLocks.GetOrAdd(serverUrl, _ => new SemaphoreSlim(1, 1));
            // No timeout or cancellation: a second caller for the same server waits until the
            // current run releases the gate.
            await gate.WaitAsync();

            try
            {
                // Pull the credential list inside the lock so that a concurrent run that just
                // finished consuming the batch is reflected when we look again.
                var fidoCredentials = await _fido2CredentialsService.GetFido2Credentials(null);

                // The URL produced from each RpId must equal serverUrl exactly apart from letter
                // case. A URL formatted differently, for example one differing only by a trailing
                // slash, matches no credential.
                var serverSsoAccounts = fidoCredentials
                    .Where(c => string.Equals(UriUtils.GetUrlFromServerName(c.RpId), serverUrl, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                if (serverSsoAccounts.Count == 0)
                {
                    _logger.LogInformation("ExecuteServerTasksForServerAsync: no FIDO credentials for server {ServerUrl}", serverUrl);
                    return;
                }

                _logger.LogInformation("Starting server tasks for server {ServerUrl}, {Count} account(s)", serverUrl, serverSsoAccounts.Count);

                // Accounts are processed one after another. ProcessCredentialServerTasksAsync
                // catches its own exceptions, so a failure on one account still lets the next one
                // run.
                foreach (var account in serverSsoAccounts)
                {
                    await ProcessCredentialServerTasksAsync(showInfoNotification, account, serverUrl);
                }

                _logger.LogInformation("Finished executing server tasks for server {ServerUrl}", serverUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing server tasks for server {ServerUrl}", serverUrl);
            }
            finally
            {
                // Runs on every exit from the try, including the early return when no credentials
                // match, so the gate is never left held.
                gate.Release();
            }
        }

        /// <summary>
        /// Runs the same per-account processing for one credential looked up by id, deriving the
        /// server URL from its RpId rather than taking it from the caller.
        /// </summary>
        public async Task ExecuteServerTasksForSingleAccountAsync(bool showInfoNotification, string ssoAccountId)
        {
            if (string.IsNullOrEmpty(ssoAccountId))
            {
                _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: ssoAccountId is empty");
                return;
            }

            var credential = await _fido2CredentialsService.GetFido2Credential(ssoAccountId);
            if (credential == null)
            {
                _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: no FIDO credential for id {AccountId}", ssoAccountId);
                return;
            }

            var displayName = credential.DisplayName ?? "n/a";
            var serverUrl = UriUtils.GetUrlFromServerName(credential.RpId);
            // A credential whose RpId yields no URL is skipped before the lock is requested, since
            // no server gate can be chosen for it.
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                _logger.LogWarning("ExecuteServerTasksForSingleAccountAsync: could not resolve server URL for account {AccountId} ({DisplayName})", ssoAccountId, displayName);
                return;
            }

            // Share the per-server lock with the batch path so tasks aren't fetched or executed
            // concurrently.
            var gate = _serverLocks.GetOrAdd(serverUrl, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync();

            try
            {
                _logger.LogInformation("Starting server tasks for single account {AccountId} ({DisplayName}) on server {ServerUrl}",
                    ssoAccountId, displayName, serverUrl);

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

        /// <summary>
        /// Fetches the task list for one account through an authorized request and executes the
        /// tasks in the order returned. A null or empty list is only logged. Any exception,
        /// including one from the fetch, is logged here and not passed back to the entry points.
        /// </summary>
        private async Task ProcessCredentialServerTasksAsync(bool showInfoNotification, AuthenticatorFido2Credential account, string serverUrl)
        {
            try
            {
                var displayName = account.DisplayName ?? "n/a";
                _logger.LogInformation("Processing account {AccountId} ({DisplayName}) with server URL '{ServerUrl}'", account.Id, displayName, serverUrl);

                var tokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
                // The provider is bound to this server and account before either request goes
                // through it. The same instance is passed on to ExecuteTaskAsync for the
                // acknowledgements.
                tokenProvider.Initialize(serverUrl, account.Id);

                // The provider supplies the JWT to the lambda. The fetch and every later
                // acknowledgement for this account go through this one provider.
                var tasks = await tokenProvider.ExecuteAuthorizedRequestAsync(jwt =>
                {
                    return _webApiClient.GetServerTasksRequestAsync(serverUrl, jwt);
                }, _logger);

                if (tasks != null && tasks.Count > 0)
                {
                    // Each task is awaited before the next starts. ExecuteTaskAsync swallows its
                    // own errors, so later tasks still run after one fails.
                    foreach (var task in tasks)
                        await ExecuteTaskAsync(task, serverUrl, tokenProvider, account.Id);
                }
                else
                {
                    _logger.LogInformation("No tasks to execute for server URL '{ServerUrl}'", serverUrl);
                }

                _logger.LogInformation("Successfully processed server URL '{ServerUrl}' for account {AccountId} ({DisplayName})", serverUrl, account.Id, displayName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing server URL '{ServerUrl}' for account {AccountId} ({DisplayName})", serverUrl, account.Id, account.DisplayName ?? "n/a");
            }
        }

        /// <summary>
        /// Runs one task's handler and acknowledges the task only if the handler returns without
        /// throwing. If a handler throws, the catch below skips the acknowledgement and the task
        /// stays unacknowledged.
        /// </summary>
        private async Task ExecuteTaskAsync(ServerTask task, string serverUrl, IAuthTokenProvider tokenProvider, string ssoAccountId)
        {
            try
            {
                // Key identifier passed to DecryptData for this SSO account. UpdatePassword builds
                // the same string for the password field.
                var id = $"HICEK_{ssoAccountId}";

                _logger.LogInformation($"Executing server task '{task.Id}' for server URL '{serverUrl}'");

                switch (task.Type)
                {
                    case "password_update":
                        _logger.LogInformation($"Executing password update task '{task.Id}'");

                        // The password_update payload is plain JSON. Only its EncryptedPassword
                        // field is RSA-encrypted, and it is decrypted inside UpdatePassword.
                        var passwordUpdateData = JsonSerializer.Deserialize<PasswordUpdateTask>(task.Data);
                        await UpdatePassword(passwordUpdateData, ssoAccountId, serverUrl);
                        break;

                    case "sync_account":
                        _logger.LogInformation($"Executing sync account task '{task.Id}'");

                        // For sync and delete tasks, the whole Data string is Base64 of
                        // RSA-encrypted UTF-8 JSON. It is decoded, decrypted, and only then
                        // deserialized.
                        byte[] decryptedBytes = _rsaKeysHelper.DecryptData(id, Convert.FromBase64String(task.Data));
                        var jsonData = Encoding.UTF8.GetString(decryptedBytes);
                        var syncData = JsonSerializer.Deserialize<ServerAccountTaskData>(jsonData);

                        await SyncAccount(syncData, ssoAccountId, serverUrl);
                        break;

                    case "delete_account":
                        _logger.LogInformation($"Executing delete account task '{task.Id}'");

                        byte[] deleteDecryptedBytes = _rsaKeysHelper.DecryptData(id, Convert.FromBase64String(task.Data));
                        var deleteJsonData = Encoding.UTF8.GetString(deleteDecryptedBytes);
                        var deleteData = JsonSerializer.Deserialize<ServerAccountTaskData>(deleteJsonData);

                        // If the payload deserializes to null, this passes a null id, and
                        // DeleteAccount then only logs a warning. The task is still acknowledged
                        // afterwards.
                        await DeleteAccount(deleteData?.AccountId, ssoAccountId);
                        break;

                    // Unrecognized task types do nothing, but control still reaches the
                    // acknowledgement below, so they are acknowledged all the same.
                    default:
                        break;
                }

                // Acknowledge the task only if it succeeds
                await tokenProvider.ExecuteAuthorizedRequestAsync(jwt =>
                {
                    return _webApiClient.AcknowledgeServerTaskRequestAsync(serverUrl, jwt, task.Id);
                }, _logger);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error executing server task '{task}' for server URL '{serverUrl}'");
            }
        }

        /// <summary>
        /// Stores a server-sent password for the account identified by the task's user principal
        /// name. If no local account matches, a new one is created. A domain type that maps to
        /// Unknown throws, so the task is not acknowledged.
        /// </summary>
        private async Task UpdatePassword(PasswordUpdateTask task, string ssoAccountId, string serverUrl)
        {
            _logger.LogInformation($"Updating password for user '{task.UserPrincipalName}'");

            // Validate and decode domain type
            var accountType = ServerDomainTypesConverter.ConvertDomainTypeToAccountType(task.DomainType);
            if (accountType == AccountType.Unknown)
            {
                throw new NotSupportedException($"Unsupported domain type '{task.DomainType}' for user '{task.UserPrincipalName}'.");
            }

            var accounts = await _passwordBasedAccountsService.GetAllAccountsAsync();

            // A match needs the same SSO account, the same type and a case-insensitive
            // DisplayLogin match. The domain name is compared only for Domain accounts. For
            // example, a Domain account with Domain "CORP" matches a task whose DomainName is
            // "corp".
            var savedAccounts = accounts
                .Where(a =>
                    a.V4SSOAccountId == ssoAccountId &&
                    a.Type == accountType &&
                    (a.Type != AccountType.Domain || a.Domain.Equals(task.DomainName, StringComparison.OrdinalIgnoreCase)) &&
                    a.DisplayLogin.Equals(task.UserPrincipalName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Decryption happens before the create/update branch, so a decryption failure throws
            // before anything is written to the store.
            byte[] decryptedBytes = _rsaKeysHelper.DecryptData($"HICEK_{ssoAccountId}", Convert.FromBase64String(task.EncryptedPassword));
            string password = Encoding.UTF8.GetString(decryptedBytes);

            // If this is a new account (i.e., it doesn't exist in storage), we create it
            if (savedAccounts.Count == 0)
            {
                _logger.LogWarning($"No matching accounts found for user '{task.UserPrincipalName}' and SSO account ID '{ssoAccountId}'");
                // Unlike SyncAccount, no ServerAccountId is set here. The user principal name is
                // stored as the UserName.
                var newAccount = new PasswordBasedWsCredentialsModel()
                {
                    UserName = task.UserPrincipalName,
                    Password = password,
                    Type = accountType,
                    Domain = task.DomainName,
                    ServerUrl = serverUrl,
                    IsCloudServer = true,
                    V4SSOAccountId = ssoAccountId,
                };

                var savedAccount = await _passwordBasedAccountsService.CreateAccountAsync(newAccount, null, null);
                await _notificationService.CreateAsync("Notification.AccountCreatedFromServer", task.UserPrincipalName);

                // Lets listeners reload the credential list. This message is sent after creating
                // an account but not after the edits in the else branch.
                WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
                _logger.LogInformation("Credentials collection changed message was sent");

                _logger.LogInformation($"Created new account from server with ID '{savedAccount.Id}' for user '{task.UserPrincipalName}'");
            }
            else
            {
                _logger.LogInformation($"Found {savedAccounts.Count} matching account(s) for user '{task.UserPrincipalName}'");

                // Every matching account receives the new password and its own notification, so
                // duplicate entries for the same user all stay in step.
                foreach (var savedAccount in savedAccounts)
                {
                    savedAccount.Password = password;
                    savedAccount.UserName = task.UserPrincipalName;

                    await _passwordBasedAccountsService.EditAccountAsync(savedAccount);
                    await _notificationService.CreateAsync("Notification.PasswordUpdatedFromServer", savedAccount.UserName);

                    _logger.LogInformation($"Password updated for user '{savedAccount.UserName}'");
                }
            }
        }

        /// <summary>
        /// Creates or updates a local account from a server account record. The login is split into
        /// user and domain according to the mapped type, and the server's account id is stored for
        /// later delete tasks.
        /// </summary>
        private async Task SyncAccount(ServerAccountTaskData task, string ssoAccountId, string serverUrl)
        {
            _logger.LogInformation($"Syncing account for login '{task.Login}' (type {task.LoginType})");

            var accountType = ServerDomainTypesConverter.ConvertLoginTypeToAccountType(task.LoginType);
            if (accountType == AccountType.Unknown)
            {
                throw new NotSupportedException($"Unsupported login type '{task.LoginType}' for login '{task.Login}'.");
            }

            // For example, Login "CORP\jdoe" with a Domain type yields userName "jdoe" and domain
            // "CORP". With a Local type it yields "jdoe" and a null domain.
            var (userName, domain) = ParseFormattedLogin(task.Login, accountType);

            var accounts = await _passwordBasedAccountsService.GetAllAccountsAsync();

            // Matching compares the stored UserName with task.Login as sent, before parsing,
            // alongside the SSO id and the type.
            var savedAccounts = accounts
                .Where(a =>
                    a.V4SSOAccountId == ssoAccountId &&
                    a.Type == accountType &&
                    a.UserName.Equals(task.Login, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (savedAccounts.Count == 0)
            {
                _logger.LogWarning($"No matching accounts found for login '{task.Login}' and SSO account ID '{ssoAccountId}'");

                var newAccount = new PasswordBasedWsCredentialsModel()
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

                var savedAccount = await _passwordBasedAccountsService.CreateAccountAsync(newAccount, null, null);
                await _notificationService.CreateAsync("Notification.AccountCreatedFromServer", savedAccount.DisplayLogin);

                WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
                _logger.LogInformation("Credentials collection changed message was sent");

                _logger.LogInformation($"Created new account from server with ID '{savedAccount.Id}' for login '{task.Login}'");
            }
            else
            {
                _logger.LogInformation($"Found {savedAccounts.Count} matching account(s) for login '{task.Login}'");

                foreach (var savedAccount in savedAccounts)
                {
                    savedAccount.Password = task.Password;
                    savedAccount.UserName = userName;
                    // Storing the server's id is what lets DeleteAccount find this account,
                    // because deletion matches on ServerAccountId.
                    savedAccount.ServerAccountId = task.AccountId;

                    var updatedAccount = await _passwordBasedAccountsService.EditAccountAsync(savedAccount);
                    // The notification uses the DisplayLogin of the account returned by
                    // EditAccountAsync, not the one that was passed in.
                    await _notificationService.CreateAsync("Notification.PasswordUpdatedFromServer", updatedAccount.DisplayLogin);

                    _logger.LogInformation($"Password updated for login '{task.Login}'");
                }
            }
        }

        /// <summary>
        /// Deletes every local account under this SSO account whose ServerAccountId matches,
        /// ignoring case. A blank id or no matches returns without changes, and in both cases the
        /// caller still acknowledges the task.
        /// </summary>
        private async Task DeleteAccount(string serverAccountId, string ssoAccountId)
        {
            if (string.IsNullOrWhiteSpace(serverAccountId))
            {
                _logger.LogWarning("Delete account task has no account id; nothing to delete");
                return;
            }

            _logger.LogInformation($"Deleting account with server account id '{serverAccountId}' for SSO account '{ssoAccountId}'");

            var accounts = await _passwordBasedAccountsService.GetAllAccountsAsync();

            var matches = accounts
                .Where(a =>
                    a.V4SSOAccountId == ssoAccountId &&
                    string.Equals(a.ServerAccountId, serverAccountId, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (matches.Count == 0)
            {
                _logger.LogInformation($"No local account matches server account id '{serverAccountId}'; nothing to delete");
                return;
            }

            foreach (var account in matches)
            {
                await _passwordBasedAccountsService.DeleteAccountAsync(account);
                await _notificationService.CreateAsync("Notification.AccountDeletedFromServer", account.DisplayLogin);

                _logger.LogInformation($"Deleted account '{account.DisplayLogin}' (ID: {account.Id}) requested by server");
            }

            // Sent once after all deletions, and only when at least one account was removed.
            WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
            _logger.LogInformation("Credentials collection changed message was sent");
        }

        /// <summary>
        /// Splits a stored "[Domain\]UserName" login into its username and optional user-domain
        /// parts based on the resolved account type.
        /// </summary>
        private static (string UserName, string Domain) ParseFormattedLogin(string login, AccountType accountType)
        {
            // A null login is treated as empty, so the result is ("", null) and not an exception.
            login ??= string.Empty;
            // This is the index of the first separator of either kind. For example,
            // "CORP\sub/jdoe" splits at the backslash, giving domain "CORP" and user "sub/jdoe".
            var separatorIndex = login.IndexOfAny(LoginSeparators);

            switch (accountType)
            {
                case AccountType.Domain:
                    // "Domain\User" or "Domain/User": the part before the separator is the domain, the rest is the username.
                    if (separatorIndex >= 0)
                        return (login.Substring(separatorIndex + 1), login.Substring(0, separatorIndex));
                    // A Domain login with no separator falls through to the final return, so the
                    // whole login becomes the username with no domain.
                    break;
                // These types drop any prefix: "PC1\admin" becomes ("admin", null), while "admin"
                // stays ("admin", null).
                case AccountType.Local:
                case AccountType.Microsoft:
                case AccountType.AzureAD:
                    // Take the part after a separator, if any; no domain is kept.
                    return (separatorIndex >= 0 ? login.Substring(separatorIndex + 1) : login, null);
            }

            // Reached for a Domain login without a separator and for any account type not listed
            // above. The login is returned unchanged, with no domain.
            return (login, null);
        }
    }
}
