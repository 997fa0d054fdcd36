namespace CyneZa.Sessions;

/// <summary>
/// One session of use of the app's data. A session has one cancellation, shared by
/// everything that uses it: ending it cancels that token, refuses new uses and completes once
/// the uses already underway have closed.
/// </summary>
public sealed class DataSession
{
    /// <summary>
    /// One source for the session's whole life; a new session brings a new one.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();
    private readonly object _lock = new();
    // The fields below are guarded by _lock.
    private int _openScopes;
    private bool _isEnded;
    private TaskCompletionSource? _drained;

    public CancellationToken Token => _cancellation.Token;

    public bool IsEnded { get { lock (_lock) return _isEnded; } }

    public void ThrowIfEnded()
    {
        if (IsEnded) throw new DataSessionEndedException(Token);
    }

    /// <summary>
    /// Marks a use of the data until the returned scope is disposed; refused once the session
    /// has ended.
    /// </summary>
    public Scope EnterScope()
    {
        lock (_lock)
        {
            if (_isEnded) throw new DataSessionEndedException(Token);
            _openScopes++;
        }
        return new Scope(this);
    }

    /// <summary>
    /// Ends the session: refuses new uses, cancels its token and returns a task that completes
    /// once the uses underway have closed.
    /// </summary>
    internal Task EndAsync()
    {
        Task drained;
        lock (_lock)
        {
            // Ending is idempotent: a later call gets the same drained task.
            if (!_isEnded)
            {
                _isEnded = true;
                _drained = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                // With no open scopes, the task completes at once.
                if (_openScopes == 0) _drained.SetResult();
            }
            drained = _drained!.Task;
        }
        // Outside the lock, so cancellation callbacks run without it. Cancelling again does
        // nothing.
        _cancellation.Cancel();
        return drained;
    }

    private void ExitScope()
    {
        TaskCompletionSource? drained = null;
        lock (_lock)
        {
            _openScopes--;
            // _drained stays null until the session ends, so the count reaching zero earlier
            // completes nothing.
            if (_openScopes == 0) drained = _drained;
        }
        drained?.TrySetResult();
    }
    
    /// <summary>A use of the data, open until disposed.</summary>
    public sealed class Scope : IDisposable
    {
        private DataSession? _session;

        internal Scope(DataSession session)
        {
            _session = session;
            // Kept after disposal, so the session can still be read.
            Session = session;
        }

        public DataSession Session { get; }

        /// <summary>
        /// The exchange makes ExitScope run once however often Dispose is called.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _session, null)?.ExitScope();
    }
}
