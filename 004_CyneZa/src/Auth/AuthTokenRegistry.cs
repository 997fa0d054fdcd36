using CyneZa.Sessions;

namespace CyneZa.Auth;

/// <summary>
/// Persists auth tokens per credential.
/// </summary>
public interface IAuthTokenStore
{
    /// <summary>
    /// The stored token, or <see langword="null"/> when there is none or it cannot be read.
    /// </summary>
    Task<AuthToken?> LoadAsync(string credentialId);

    Task SaveAsync(string credentialId, AuthToken token);

    /// <summary>
    /// Discards a stored token. A missing one is not an error.
    /// </summary>
    void Remove(string credentialId);
}

/// <summary>
/// Hands out a fresh token per credential, loading the stored one first and refreshing it once it comes within
/// <see cref="RefreshMargin"/> of expiry.
/// </summary>
/// <remarks>
/// Concurrent callers for one credential share a single refresh. Failures of the store are ignored: a token that
/// cannot be loaded is refreshed, one that cannot be saved is still used.
/// </remarks>
public sealed class AuthTokenRegistry
{
    /// <summary>
    /// How long before its expiry a token stops being handed out.
    /// </summary>
    public static readonly TimeSpan RefreshMargin = TimeSpan.FromSeconds(60);

    private readonly IAuthTokenStore _store;
    private readonly TimeProvider _timeProvider;
    private readonly DataSessions _sessions;
    private readonly CredentialGate _gate;
    private readonly object _lock = new();
    /// <summary>
    /// One entry per credential. Its fields are read and written only under _lock.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new();

    public AuthTokenRegistry(IAuthTokenStore store, TimeProvider timeProvider, DataSessions sessions, CredentialGate gate)
    {
        _store = store;
        _timeProvider = timeProvider;
        _sessions = sessions;
        _gate = gate;
    }

    /// <summary>
    /// A fresh token for the credential, obtained through <paramref name="refresh"/> when none is at hand.
    /// </summary>
    public async Task<AuthToken> GetTokenAsync(string credentialId, Func<CancellationToken, Task<AuthToken>> refresh)
    {
        ArgumentException.ThrowIfNullOrEmpty(credentialId);
        _sessions.ForCaller.ThrowIfEnded();

        Entry entry;
        TaskCompletionSource<AuthToken>? ownFlight = null;
        Task<AuthToken> flight;

        lock (_lock)
        {
            entry = GetOrAddEntry(credentialId);

            // A fresh cached token returns at once, without touching the store or the gate.
            if (entry.Token is not null && IsFresh(entry.Token))
                return entry.Token;

            // Only the caller that creates the flight runs the refresh. Later callers await the
            // same task, so concurrent requests share one refresh.
            if (entry.Flight is null)
            {
                // RunContinuationsAsynchronously keeps waiters' continuations off the thread that
                // completes the flight.
                ownFlight = new TaskCompletionSource<AuthToken>(TaskCreationOptions.RunContinuationsAsynchronously);
                entry.Flight = ownFlight.Task;
            }

            flight = entry.Flight;
        }

        // RunFlightAsync never throws. Its failure reaches every caller, the owner included,
        // through the flight task.
        if (ownFlight is not null)
            await RunFlightAsync(credentialId, entry, refresh, ownFlight).ConfigureAwait(false);

        return await flight.ConfigureAwait(false);
    }

    /// <summary>
    /// Drops a token the server rejected, unless it has already been replaced.
    /// </summary>
    public void Revoke(string credentialId, string rejectedToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(credentialId);
        ArgumentException.ThrowIfNullOrEmpty(rejectedToken);

        lock (_lock)
        {
            // Comparing the raw token keeps a late rejection of an old token from dropping one
            // that a refresh has already put in its place.
            if (!_entries.TryGetValue(credentialId, out var entry) || entry.Token?.RawData != rejectedToken)
                return;

            entry.Token = null;

            // While a flight runs, the stored copy is left alone. The flight saves its own token,
            // and a removal racing that save could erase it.
            if (entry.Flight is null)
                TryRemoveStored(credentialId);
        }
    }

    /// <summary>
    /// Drops everything known about the credential, including its stored token.
    /// </summary>
    public void Forget(string credentialId)
    {
        ArgumentException.ThrowIfNullOrEmpty(credentialId);

        lock (_lock)
        {
            _entries.Remove(credentialId);
            TryRemoveStored(credentialId);
        }
    }

    /// <summary>
    /// Drops the cached tokens, leaving the stored ones.
    /// </summary>
    public void Clear()
    {
        lock (_lock)
        {
            // New entries start unloaded, so the next call reads the store again.
            _entries.Clear();
        }
    }

    private async Task RunFlightAsync(
        string credentialId, Entry entry, Func<CancellationToken, Task<AuthToken>> refresh, TaskCompletionSource<AuthToken> flight)
    {
        try
        {
            var token = await ObtainUnderLeaseAsync(credentialId, entry, refresh).ConfigureAwait(false);
            // The flight is detached before it completes, so a caller that sees the result and
            // asks again starts a new flight instead of joining the finished one.
            EndFlight(entry, flight);
            flight.SetResult(token);
        }
        catch (Exception ex)
        {
            EndFlight(entry, flight);
            flight.SetException(ex);
        }
    }

    private async Task<AuthToken> ObtainUnderLeaseAsync(
        string credentialId, Entry entry, Func<CancellationToken, Task<AuthToken>> refresh)
    {
        using var lease = _gate.EnterLease(credentialId);

        // Once the lease is stopped, a failure becomes the lease's stopped exception, except
        // session-ended and credential-changing ones, which pass through unchanged.
        try
        {
            return await ObtainAsync(credentialId, entry, refresh, lease.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (lease.IsStopped && ex is not DataSessionEndedException and not CredentialChangingException)
        {
            throw lease.CreateStoppedException(ex);
        }
    }

    private async Task<AuthToken> ObtainAsync(
        string credentialId, Entry entry, Func<CancellationToken, Task<AuthToken>> refresh, CancellationToken cancellation)
    {
        bool isLoaded;

        lock (_lock)
        {
            // The store is consulted only on an entry's first flight. Later flights go straight to
            // refresh.
            isLoaded = entry.IsLoaded;
        }

        if (!isLoaded)
        {
            var stored = await LoadStoredAsync(credentialId).ConfigureAwait(false);

            lock (_lock)
            {
                // Checked under the lock, so nothing is cached after the lease stops.
                cancellation.ThrowIfCancellationRequested();
                entry.IsLoaded = true;

                if (stored is not null && IsFresh(stored))
                {
                    entry.Token = stored;
                    return stored;
                }
            }
        }

        cancellation.ThrowIfCancellationRequested();
        var token = await refresh(cancellation).ConfigureAwait(false);
        // Checked again, so a token obtained after the lease stopped is neither saved nor cached.
        cancellation.ThrowIfCancellationRequested();
        await TrySaveAsync(credentialId, token).ConfigureAwait(false);

        lock (_lock)
        {
            // The final check and the cache write share the lock, so a stop cannot slip in between
            // them.
            cancellation.ThrowIfCancellationRequested();
            entry.Token = token;
        }

        return token;
    }

    private void EndFlight(Entry entry, TaskCompletionSource<AuthToken> flight)
    {
        lock (_lock)
        {
            // Clears only its own flight, leaving any other in place.
            if (entry.Flight == flight.Task)
                entry.Flight = null;
        }
    }

    /// <remarks>
    /// Always called with <see cref="_lock"/> held.
    /// </remarks>
    private Entry GetOrAddEntry(string credentialId)
    {
        if (!_entries.TryGetValue(credentialId, out var entry))
        {
            entry = new Entry();
            _entries.Add(credentialId, entry);
        }

        return entry;
    }

    /// <summary>
    /// A token is fresh only with more than RefreshMargin left. Example: ValidTo 10:01:00 and now
    /// 10:00:00 leaves exactly 60 s, so the token is refreshed.
    /// </summary>
    private bool IsFresh(AuthToken token) => token.ValidTo - _timeProvider.GetUtcNow() > RefreshMargin;

    private async Task<AuthToken?> LoadStoredAsync(string credentialId)
    {
        try
        {
            return await _store.LoadAsync(credentialId).ConfigureAwait(false);
        }
        catch
        {
            // An unreadable store counts as empty, so the credential is refreshed instead.
            return null;
        }
    }

    private async Task TrySaveAsync(string credentialId, AuthToken token)
    {
        try
        {
            await _store.SaveAsync(credentialId, token).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    private void TryRemoveStored(string credentialId)
    {
        try
        {
            _store.Remove(credentialId);
        }
        catch
        {
        }
    }

    private sealed class Entry
    {
        public AuthToken? Token;
        public bool IsLoaded;
        public Task<AuthToken>? Flight;
    }
}
