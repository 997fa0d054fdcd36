namespace CyneZa.Sessions;

/// <summary>
/// A use found its lease stopped, or a lease was refused, because a change of its credential
/// began.
/// </summary>
public sealed class CredentialChangingException : OperationCanceledException
{
    /// <summary>
    /// The message names both deletion and re-registration, since the gate is not told which change
    /// it is.
    /// </summary>
    public CredentialChangingException(string credentialId, CancellationToken token,
        Exception? innerException = null)
        : base($"Credential {credentialId} is being deleted or registered again.", innerException, token)
        => CredentialId = credentialId;

    public string CredentialId { get; }
}
