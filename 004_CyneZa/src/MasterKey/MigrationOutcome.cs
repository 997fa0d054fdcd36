namespace CyneZa.MasterKey;

/// <summary>The result of migrating a master key from the legacy store.</summary>
public enum MigrationOutcome
{
    /// <summary>
    /// Listed first, so the default value of this enum is NotNeeded.
    /// </summary>
    NotNeeded,
    Migrated,
    MigratedWithoutBiometric,
    StalePin,
    Failed,
}
