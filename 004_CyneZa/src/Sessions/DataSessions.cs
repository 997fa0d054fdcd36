namespace CyneZa.Sessions;

/// <summary>
/// The current <see cref="DataSession"/>. Ending it returns a token whose disposal opens the
/// next one.
/// </summary>
public sealed class DataSessions
{
    private readonly object _lock = new();
    /// <summary>
    /// A pinned flow keeps its session after a new one opens.
    /// </summary>
    private readonly AsyncLocal<DataSession?> _flowSession = new();
    // _current and _endings are guarded by _lock.
    private DataSession _current = new();
    private int _endings;

    public DataSession Current { get { lock (_lock) return _current; } }

    /// <summary>
    /// The session a use begun on the caller's flow attaches to: the one pinned to the flow,
    /// otherwise the current one.
    /// </summary>
    public DataSession ForCaller => _flowSession.Value ?? Current;

    /// <summary>Pins the current session to the flow until disposed; nested flows keep the outer pin.</summary>
    public IDisposable BeginFlow()
    {
        var previous = _flowSession.Value;
        // A nested flow keeps the outer pin rather than the current session.
        _flowSession.Value = previous ?? Current;
        return new FlowScope(this, previous);
    }

    /// <summary>Marks a use of the data in the caller's session.</summary>
    public DataSession.Scope EnterScope() => ForCaller.EnterScope();

    /// <summary>
    /// Ends the current session, waits for its uses to close, and returns a token whose
    /// disposal opens the next one; ends may overlap, and a new session opens when the last
    /// of them has been released.
    /// </summary>
    public async Task<IDisposable> EndAsync()
    {
        DataSession ending;
        lock (_lock)
        {
            // Counted before waiting, so releasing an earlier end cannot open a session while this
            // one is still ending.
            _endings++;
            ending = _current;
        }

        var begins = new Ending(this);
        try { await ending.EndAsync().ConfigureAwait(false); }
        catch { begins.Dispose(); throw; }
        return begins;
    }

    private void Begin()
    {
        lock (_lock)
        {
            // Opens a session only when no end is outstanding. With two ends overlapping, _endings
            // goes 2 → 1 (nothing opens), then 1 → 0 (a new session opens).
            if (--_endings != 0 || !_current.IsEnded) return;
            _current = new DataSession();
        }
    }

    private sealed class FlowScope(DataSessions owner, DataSession? previous) : IDisposable
    {
        /// <summary>
        /// Restores the pin that was there before, so pins must be disposed innermost first.
        /// </summary>
        public void Dispose() => owner._flowSession.Value = previous;
    }

    private sealed class Ending(DataSessions owner) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            // Only the first Dispose counts.
            if (Interlocked.Exchange(ref _disposed, 1) == 0) owner.Begin();
        }
    }
}
