namespace CyneZa.Sessions;

/// <summary>
/// The data session has ended, so an operation that needed it was stopped.
/// </summary>
public sealed class DataSessionEndedException : OperationCanceledException
{
    /// <summary>
    /// Carries the session's token, so a catcher can match it against the token it was using.
    /// </summary>
    public DataSessionEndedException(CancellationToken token, Exception? innerException = null)
        : base("The data session has ended.", innerException, token) { }
}
