/*
 * Runs startup work for each server that the stored FIDO2 SSO credentials point to. It groups the
 * credentials by the server URL derived from each RpId and runs one pipeline per server in a fixed
 * order: compatibility check, account verification, profile sync, then server tasks.
 * StartBackgroundInitializationAsync starts pipelines for every distinct server, waits for them,
 * then applies one aggregated compatibility UI update and posts a
 * CredentialsCollectionChangedMessage. EnsureInitializedAsync awaits only the pipeline of one
 * account's server. Pipeline tasks are registered under a lock so concurrent callers share one
 * task per server, and ResetSessionState cancels the current session and drops every registration.
 */
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Messages;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Modules.VersionCompatibility;
using CyneZa.Modules.VersionCompatibility.Models;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;

namespace CyneZa.Modules.AppStartup;

sealed class ServerInitializationCoordinator : IServerInitializationCoordinator
{
    /// <summary>
    /// Guards both the registry and the swap of _sessionCts, so the lookup, the token read and the
    /// insert happen as one step; the concurrent dictionary alone would not make that sequence
    /// atomic.
    /// </summary>
    private readonly object _pipelineRegistrationLock = new();
    private readonly ConcurrentDictionary<string, Task<bool>> _initializationByServerUrl =
        new(StringComparer.OrdinalIgnoreCase);

    private readonly IAuthenticatorFido2CredentialsService _authenticatorFido2CredentialsService;
    private readonly IVersionCompatibilityService _versionCompatibilityService;
    private readonly ISSOAccountSynchronizationService _ssoAccountSynchronizationService;
    private readonly IUserProfileService _userProfileService;
    private readonly IServerTasksExecutor _serverTasksExecutor;
    private readonly ILogger<ServerInitializationCoordinator> _logger;

    /// <summary>
    /// Cancelled on reset. A fresh source is created for each new session so that
    /// pipelines registered before a reset can be cancelled without blocking new ones.
    /// </summary>
    private CancellationTokenSource _sessionCts = new();

    public ServerInitializationCoordinator(
        IAuthenticatorFido2CredentialsService authenticatorFido2CredentialsService,
        IVersionCompatibilityService versionCompatibilityService,
        ISSOAccountSynchronizationService ssoAccountSynchronizationService,
        IUserProfileService userProfileService,
        IServerTasksExecutor serverTasksExecutor,
        ILogger<ServerInitializationCoordinator> logger)
    {
        _authenticatorFido2CredentialsService = authenticatorFido2CredentialsService;
        _versionCompatibilityService = versionCompatibilityService;
        _ssoAccountSynchronizationService = ssoAccountSynchronizationService;
        _userProfileService = userProfileService;
        _serverTasksExecutor = serverTasksExecutor;
        _logger = logger;
    }

    // ── Public API ────────────────────────────────────────────────────────────

    public void ResetSessionState()
    {
        lock (_pipelineRegistrationLock)
        {
            // Cancel comes before Dispose so pipelines that already captured the old token see the
            // cancellation; an ObjectDisposedException from an already disposed source is ignored.
            try { _sessionCts.Cancel(); } catch (ObjectDisposedException) { }
            _sessionCts.Dispose();
            // Later registrations take their token from this new source, so they are not affected
            // by the cancellation just issued.
            _sessionCts = new CancellationTokenSource();
            _initializationByServerUrl.Clear();
        }

        _logger.LogInformation(
            "ServerInit session reset: cancelled pending pipelines and cleared per-server task registrations");
    }

    public async Task StartBackgroundInitializationAsync()
    {
        try
        {
            _logger.LogInformation(
                "ServerInit phase={Phase} thread={ThreadId} isMainThread={IsMainThread}",
                "BackgroundInit",
                Environment.CurrentManagedThreadId,
                MainThread.IsMainThread);

            // Reset registration state so a fresh list of pipelines can be started; a pipeline still
            // running stays registered and is shared, so it neither runs twice nor is cancelled.
            lock (_pipelineRegistrationLock)
            {
                // ConcurrentDictionary allows removal while it is being enumerated. Only finished
                // tasks are removed, including false, failed or cancelled ones, so those servers
                // run again, while running tasks are kept and reused.
                foreach (var entry in _initializationByServerUrl)
                {
                    if (entry.Value.IsCompleted)
                        _initializationByServerUrl.TryRemove(entry.Key, out _);
                }
            }

            // Credentials are read again on each call, so accounts added since the last run are
            // picked up.
            var allAccounts = await _authenticatorFido2CredentialsService.GetFido2Credentials();
            if (allAccounts == null || allAccounts.Count == 0)
            {
                _logger.LogInformation("Server initialization: no v4 SSO accounts, nothing to do");
                return;
            }

            // Each RpId is mapped to a URL, blank results are dropped and duplicates are removed
            // case-insensitively; two accounts whose RpIds map to the same URL, even with
            // different letter case, produce one pipeline.
            var uniqueUrls = allAccounts
                .Select(a => UriUtils.GetUrlFromServerName(a.RpId))
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (uniqueUrls.Count == 0)
            {
                _logger.LogInformation("Server initialization: no distinct server URLs");
                return;
            }

            var tasks = new List<Task<bool>>();
            foreach (var url in uniqueUrls)
            {
                // Returns the already registered task when a pipeline for this URL is running or
                // finished, so a pipeline started earlier by EnsureInitializedAsync is joined
                // rather than started twice.
                tasks.Add(GetOrStartPipelineTask(url));
            }

            // Pipelines return true or false and do not throw for ordinary errors, but they
            // rethrow cancellation; after a reset this await throws and the catch below ends the
            // call before the aggregated UI update and the message are sent.
            await Task.WhenAll(tasks);

            _logger.LogInformation(
                "ServerInit phase={Phase} serverCount={ServerCount} outcome={Outcome}",
                "BackgroundInit",
                uniqueUrls.Count,
                "Completed");

            // All servers finished — read the cached snapshot and apply a single aggregated UI transition.
            var merged = await _versionCompatibilityService.GetCachedResultAsync();
            // The merged snapshot is read only after every pipeline has finished, so the UI sees
            // one combined transition instead of one per server.
            if (merged is not null)
            {
                // The UI update is marshalled to the main thread because this method may be
                // running on a background thread.
                await MainThread.InvokeOnMainThreadAsync(
                    () => _versionCompatibilityService.ApplyAggregatedCompatibilityUiAsync(merged));
            }
            else
            {
                _logger.LogInformation(
                    "Server initialization: no version compatibility snapshot after pipelines; skipping aggregated UI");
            }

            // Notify listeners that the credentials collection has changed.
            WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
            _logger.LogInformation("Posted credentials collection changed after background server initialization");
        }
        catch (OperationCanceledException)
        {
            // Both catch blocks log and return, so this method never throws to its caller.
            _logger.LogInformation("Server initialization coordinator: background init cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Server initialization coordinator failed to schedule pipelines");
        }
    }

    /// <summary>
    /// Returns true whenever there is nothing to wait for: an empty id, a null credential list, an
    /// unknown account, or a URL that is blank. It returns false only when that server's pipeline
    /// stopped because an update is required, and it rethrows cancellation when a reset cancels the
    /// pipeline being awaited.
    /// </summary>
    public async Task<bool> EnsureInitializedAsync(string ssoAccountId)
    {
        if (string.IsNullOrEmpty(ssoAccountId))
        {
            return true;
        }

        // Determine which server this account belongs to so we can target the right pipeline.
        var credentials = await _authenticatorFido2CredentialsService.GetFido2Credentials();
        var account = credentials?.FirstOrDefault(a => a.Id == ssoAccountId);
        var serverUrl = account is not null ? UriUtils.GetUrlFromServerName(account.RpId) : null;

        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            return true;
        }

        // Starts the pipeline when none is registered yet, for example before the background start
        // has run or right after a reset.
        var pipelineTask = GetOrStartPipelineTask(serverUrl);
        return await pipelineTask;
    }

    // ── Pipeline registry ─────────────────────────────────────────────────────

    /// <summary>
    /// Returns (or creates) the pipeline task for the given server URL.
    /// Registration happens under <c>_pipelineRegistrationLock</c>, so concurrent callers
    /// (e.g. <see cref="EnsureInitializedAsync"/> running in parallel with the background start)
    /// share a single pipeline per server.
    /// </summary>
    private Task<bool> GetOrStartPipelineTask(string serverUrl)
    {
        lock (_pipelineRegistrationLock)
        {
            if (_initializationByServerUrl.TryGetValue(serverUrl, out var existing))
            {
                return existing;
            }

            // The token is read inside the lock, so a pipeline is always tied to the session that
            // registered it and a concurrent reset cannot hand it a disposed source.
            var ct = _sessionCts.Token;
            // The async method runs synchronously up to its first await while the lock is held;
            // its task is stored before the lock is released, so no other caller can start a
            // second pipeline for the same URL.
            var task = RunServerInitializationPipelineAsync(serverUrl, ct);
            _initializationByServerUrl[serverUrl] = task;
            return task;
        }
    }

    /// <summary>
    /// Pipeline steps per server (strict order):
    ///   0. Version compatibility check — must pass before anything else.
    ///   1. SSO account verification.
    ///   2. User profile sync.
    ///   3. Server tasks.
    /// </summary>
    private async Task<bool> RunServerInitializationPipelineAsync(string serverUrl, CancellationToken ct)
    {
        // Gathered at pipeline start; used for logging in every sub-step.
        string ssoAccountIds = "";

        try
        {
            var allAccounts = await _authenticatorFido2CredentialsService.GetFido2Credentials();
            // Uses the same URL mapping and case-insensitive comparison as the registry, so the
            // accounts found here match the key the pipeline was registered under.
            var accountsOnServer = (allAccounts ?? [])
                .Where(a => string.Equals(
                    UriUtils.GetUrlFromServerName(a.RpId),
                    serverUrl,
                    StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Comma-joined ids, for example "id1,id2", used only in log messages; the value stays
            // empty if the credential read fails.
            ssoAccountIds = string.Join(',', accountsOnServer.Select(a => a.Id));


            // ── Step 0: Version compatibility ─────────────────────────────
            var compatResult = await _versionCompatibilityService.CheckServerCompatibilityAsync(serverUrl, ct);

            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome} compatStatus={CompatStatus}",
                "Compatibility",
                serverUrl,
                ssoAccountIds,
                "Completed",
                compatResult.Status);

            // A Required status stops the pipeline before any account work, and the false result
            // stays registered, so later EnsureInitializedAsync calls for this server also get
            // false until a prune or a reset.
            if (compatResult.Status == VersionCompatibilityStatus.Required)
            {
                await _versionCompatibilityService.ShowUpdateRequiredPageIdempotentAsync();

                _logger.LogInformation(
                    "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome} pipelineResult={PipelineResult}",
                    "Pipeline",
                    serverUrl,
                    ssoAccountIds,
                    "Required",
                    false);

                // false — pipeline did not complete; stay registered so EnsureInitializedAsync also fails.
                return false;
            }

            // Cancellation is checked between steps so a reset stops the pipeline at the next step
            // boundary; the account steps also check before each account.
            ct.ThrowIfCancellationRequested();

            // ── Step 1: SSO account verification ─────────────────────────
            await SynchronizeAccountsForServerAsync(accountsOnServer, ct);

            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome}",
                "SsoVerify",
                serverUrl,
                ssoAccountIds,
                "Completed");

            ct.ThrowIfCancellationRequested();

            // ── Step 2: Profile sync ──────────────────────────────────────
            await SyncProfilesForServerAccountsAsync(accountsOnServer, ct);

            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome}",
                "ProfileSync",
                serverUrl,
                ssoAccountIds,
                "Completed");

            ct.ThrowIfCancellationRequested();

            // ── Step 3: Server tasks ──────────────────────────────────────
            await RunServerTasksAfterInitAsync(serverUrl, accountsOnServer, ct);

            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome}",
                "ServerTasks",
                serverUrl,
                ssoAccountIds,
                "Completed");

            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome} pipelineResult={PipelineResult}",
                "Pipeline",
                serverUrl,
                ssoAccountIds,
                "Completed",
                true);

            return true;
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation(
                "ServerInit phase={Phase} serverUrl={ServerUrl} ssoAccountIds={SsoAccountIds} outcome={Outcome}",
                "Pipeline",
                serverUrl,
                ssoAccountIds,
                "Cancelled");

            // Rethrowing puts the task into the cancelled state, so awaiting callers see the
            // cancellation and the next background start removes the task as completed.
            throw;
        }
        catch (Exception ex)
        {
            // The failed pipeline still counts as completed, so the next background start prunes
            // it and retries this server.
            _logger.LogError(ex, "Server initialization pipeline failed for '{ServerUrl}'", serverUrl);
            // Pipeline completed (with an error) — return true so downstream callers don't block.
            return true;
        }
    }

    // ── Step 1: SSO accounts ──────────────────────────────────────────────────

    private async Task SynchronizeAccountsForServerAsync(
        IReadOnlyList<AuthenticatorFido2Credential> accountsOnServer,
        CancellationToken ct)
    {
        // Accounts are verified one after another; a failure on one account is handled inside
        // SynchronizeOneAccountAsync and does not stop the others.
        foreach (var account in accountsOnServer)
        {
            ct.ThrowIfCancellationRequested();
            await SynchronizeOneAccountAsync(account);
        }
    }

    private async Task SynchronizeOneAccountAsync(AuthenticatorFido2Credential account)
    {
        try
        {
            await _ssoAccountSynchronizationService.VerifyAccountAccessAsync(account.Id, account.RpId);
        }
        catch (ServerActionException ex)
        {
            // Server action errors are passed to the synchronization service together with the
            // account id, while all other errors are only logged, so neither kind stops the
            // pipeline.
            await _ssoAccountSynchronizationService.HandleServerActionExceptionAsync(ex, account.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "SSO verify failed during init for account {AccountId} ({DisplayName})",
                account.Id,
                account.DisplayName ?? "n/a");
        }
    }

    // ── Step 2: Profile sync ──────────────────────────────────────────────────

    private async Task SyncProfilesForServerAccountsAsync(
        IReadOnlyList<AuthenticatorFido2Credential> accountsOnServer,
        CancellationToken ct)
    {
        // Profiles are synced sequentially and each account's failure is logged and skipped, so
        // one bad profile does not end the pipeline.
        foreach (var account in accountsOnServer)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                await _userProfileService.SyncProfileForCredentialAsync(account.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    ex,
                    "Profile sync failed during init for account {AccountId} ({DisplayName})",
                    account.Id,
                    account.DisplayName ?? "n/a");
            }
        }
    }

    // ── Step 3: Server tasks ──────────────────────────────────────────────────

    /// <summary>
    /// Runs server tasks for the given server via <see cref="IServerTasksExecutor"/>.
    /// Skipped when the server has no accounts.
    /// </summary>
    private async Task RunServerTasksAfterInitAsync(
        string serverUrl,
        IReadOnlyList<AuthenticatorFido2Credential> accountsOnServer,
        CancellationToken ct)
    {
        if (accountsOnServer.Count == 0)
        {
            return;
        }

        ct.ThrowIfCancellationRequested();

        try
        {
            // Called once per server rather than once per account, with the info notification
            // turned on.
            await _serverTasksExecutor.ExecuteServerTasksForServerAsync(showInfoNotification: true, serverUrl: serverUrl);
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so a failing server-task run still lets the
            // pipeline return true.
            _logger.LogError(ex, "Server tasks failed during init for server {ServerUrl}", serverUrl);
        }
    }
}
