namespace CyneZa.MasterKey;

/// <summary>The result of unlocking the master key.</summary>
public enum UnlockOutcome
{
    /// <summary>
    /// Listed first, so the default value of this enum is Unlocked.
    /// </summary>
    Unlocked,
    WrongPin,
    Cancelled,
    KeyMissing,
    KeyInvalidated,
    DataCorrupt,
    Transient,
}
