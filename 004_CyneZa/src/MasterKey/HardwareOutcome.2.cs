namespace CyneZa.MasterKey;

/// <summary>The result of a master key hardware operation.</summary>
public enum HardwareOutcome
{
    /// <summary>
    /// Listed first, so the default value of this enum is Success.
    /// </summary>
    Success,
    KeyMissing,
    KeyInvalidated,
    Cancelled,
    Transient,
}
