using System.Collections.Immutable;

namespace CyneZa.Sessions;

/// <summary>
/// Credential lifetime for the data session. A use of a credential takes a lease, whose
/// token is cancelled when the credential is changed or the session ends, and a change of one
/// (deleting it, or registering it again) first cancels every lease on that credential and
/// waits for them to close. One change of a credential runs at a time, and a lease is refused
/// while a change of that credential is in progress. A flow that holds a lease on a
/// credential is refused a change of it rather than left waiting for itself.
/// </summary>
public sealed class CredentialGate
{
    /// <summary>How long waiting for uses to stop may take before the slow-change callback is called.</summary>
    public static readonly TimeSpan SlowChangeThreshold = TimeSpan.FromSeconds(5);

    public sealed class Lease : IDisposable
    {
        private readonly CredentialGate _gate;
        private readonly DataSession.Scope _scope;
        private readonly CancellationTokenSource _cancellation;
        private int _disposed;

        internal Lease(
            CredentialGate gate,
            string credentialId,
            State state,
            DataSession.Scope scope,
            CancellationTokenSource cancellation)
        {
            _gate = gate;
            CredentialId = credentialId;
            State = state;
            _scope = scope;
            _cancellation = cancellation;
        }

        public string CredentialId { get; }

        /// <summary>Cancelled when the credential is changed or the session is ended, whichever comes first.</summary>
        public CancellationToken Token => _cancellation.Token;

        /// <summary>Whether the use must stop — use Token to wait for that instead.</summary>
        public bool IsStopped => _cancellation.IsCancellationRequested;

        internal State State { get; }

        /// <summary>
        /// The exception for an operation that finds its lease stopped: the session's end when
        /// the session has ended, and a credential change otherwise.
        /// </summary>
        public OperationCanceledException CreateStoppedException(Exception? innerException = null)
            => _scope.Session.IsEnded
                ? new DataSessionEndedException(Token, innerException)
                : new CredentialChangingException(CredentialId, Token, innerException);

        public void Dispose()
        {
            // Only the first Dispose releases, so the lease count never drops twice for one lease.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            // Released before the scope is exited, so a change waiting on this credential can go
            // on.
            _gate.Release(this);
            _cancellation.Dispose();
            _scope.Dispose();
        }
    }

    /// <summary>
    /// One credential's gate. States are never removed; a change clears IsClosing and Drained
    /// and replaces Cancellation when it returns.
    /// </summary>
    internal sealed class State
    {
        /// <summary>
        /// Leases taken and not yet disposed, over every flow.
        /// </summary>
        public int Leases;
        public bool IsClosing;
        public TaskCompletionSource? Drained;
        public readonly SemaphoreSlim ChangeLock = new(1, 1);
        public CancellationTokenSource Cancellation = new();
    }

    private readonly DataSessions _sessions;
    private readonly TimeProvider _timeProvider;
    // _states and the fields of every State are guarded by _lock.
    private readonly object _lock = new();
    private readonly Dictionary<string, State> _states = new();
    /// <summary>
    /// Per flow, how many leases it holds on each credential. The value is replaced rather than
    /// mutated, so a child flow keeps the counts it started with.
    /// </summary>
    private readonly AsyncLocal<ImmutableDictionary<string, int>?> _heldByFlow = new();
    private readonly Action<string>? _onSlowChange;

    public CredentialGate(DataSessions sessions, TimeProvider timeProvider, Action<string>? onSlowChange = null)
    {
        _sessions = sessions;
        _timeProvider = timeProvider;
        _onSlowChange = onSlowChange;
    }

    /// <summary>
    /// Takes a lease without waiting, and throws while a change of that credential is in
    /// progress. The caller's session is entered with the lease, so ending the session
    /// cancels the lease too.
    /// </summary>
    public Lease EnterLease(string credentialId)
    {
        ArgumentException.ThrowIfNullOrEmpty(credentialId);
        // Entered before the lock and disposed again if the lease is refused, so the session's
        // count of open uses stays balanced.
        var scope = _sessions.EnterScope();
        Lease lease;
        try
        {
            lock (_lock)
            {
                var state = GetOrAddState(credentialId);
                // Refused at once, not queued, with the token that the running change has
                // cancelled.
                if (state.IsClosing)
                    throw new CredentialChangingException(credentialId, state.Cancellation.Token);
                state.Leases++;
                // Linked, so either the session's end or a change of the credential cancels the
                // lease.
                var cancellation = CancellationTokenSource.CreateLinkedTokenSource(
                    scope.Session.Token, state.Cancellation.Token);
                lease = new Lease(this, credentialId, state, scope, cancellation);
            }
        }
        catch
        {
            scope.Dispose();
            throw;
        }
        // Recorded only on this flow and the flows it later starts.
        var held = _heldByFlow.Value ?? ImmutableDictionary<string, int>.Empty;
        _heldByFlow.Value = held.SetItem(credentialId, held.GetValueOrDefault(credentialId) + 1);
        return lease;
    }

    /// <summary>
    /// Runs a change of the credential once no use of it remains: the leases underway are
    /// cancelled and waited for, and new ones are refused meanwhile. A flow that holds a lease
    /// on the credential cannot change it. One change runs at a time, and the change does not
    /// run if the session ended while waiting.
    /// </summary>
    public async Task ChangeAsync(string credentialId, Func<Task> change)
    {
        ArgumentException.ThrowIfNullOrEmpty(credentialId);

        // Sees only leases taken on this flow or by its ancestors before it began. Waiting for
        // one's own lease would never finish.
        if (_heldByFlow.Value?.ContainsKey(credentialId) == true)
            throw new InvalidOperationException($"The caller holds a lease on credential {credentialId} " +
                "and cannot change it.");

        using var scope = _sessions.EnterScope();
        State state;
        lock (_lock)
            state = GetOrAddState(credentialId);
        await state.ChangeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            Task drained;
            CancellationTokenSource cancelling;
            lock (_lock)
            {
                // IsClosing is set before cancelling, so no lease can start between the cancel and
                // the drain.
                state.IsClosing = true;
                cancelling = state.Cancellation;
                // With no leases nothing is awaited. Otherwise Release completes Drained when the
                // count reaches zero.
                state.Drained = state.Leases == 0
                    ? null
                    : new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                drained = state.Drained?.Task ?? Task.CompletedTask;
            }
            // Cancelled outside _lock, so callbacks registered on the token run without holding
            // it.
            cancelling.Cancel();
            await WaitForLeasesAsync(credentialId, drained).ConfigureAwait(false);
            // The change does not run if the session ended during the wait; the finally block
            // still resets the state.
            scope.Session.ThrowIfEnded();
            await change().ConfigureAwait(false);
        }
        finally
        {
            CancellationTokenSource held;
            lock (_lock)
            {
                // Reset even when the change throws. The fresh source keeps leases taken
                // afterwards from starting out cancelled.
                state.IsClosing = false;
                state.Drained = null;
                held = state.Cancellation;
                state.Cancellation = new CancellationTokenSource();
            }
            held.Dispose();
            state.ChangeLock.Release();
        }
    }

    private async Task WaitForLeasesAsync(string credentialId, Task drained)
    {
        if (drained.IsCompleted) return;
        // Only for reporting: the wait itself has no time limit. The delay runs on the injected
        // time provider.
        var slow = Task.Delay(SlowChangeThreshold, _timeProvider);
        if (await Task.WhenAny(drained, slow).ConfigureAwait(false) == slow)
            _onSlowChange?.Invoke(credentialId);
        await drained.ConfigureAwait(false);
    }

    private State GetOrAddState(string credentialId)
    {
        if (!_states.TryGetValue(credentialId, out var state))
        {
            state = new State();
            _states.Add(credentialId, state);
        }
        return state;
    }

    private void Release(Lease lease)
    {
        TaskCompletionSource? drained = null;
        lock (_lock)
        {
            var state = lease.State;
            // Drained is null unless a change is waiting, so reaching zero otherwise completes
            // nothing.
            if (--state.Leases == 0) drained = lease.State.Drained;
        }
        drained?.TrySetResult();

        // The entry is removed when its count reaches zero, so the ContainsKey check in
        // ChangeAsync sees that the flow holds no lease.
        var held = _heldByFlow.Value;
        if (held is not null && held.TryGetValue(lease.CredentialId, out var count))
            _heldByFlow.Value = count > 1 ? held.SetItem(lease.CredentialId, count - 1) : held.Remove(lease.CredentialId);
    }
}
