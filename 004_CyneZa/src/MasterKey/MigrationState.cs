namespace CyneZa.MasterKey;

/// <summary>When a migration from the legacy store is due.</summary>
public enum MigrationState
{
    /// <summary>
    /// Listed first, so the default value of this enum is NotNeeded.
    /// </summary>
    NotNeeded,
    AtStart,
    AtPinEntry,
    Unreadable,
}
