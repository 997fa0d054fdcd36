namespace CyneZa.Modules.VersionCompatibility;

/// <summary>
/// Current known client-vs-server compatibility state.
/// </summary>
public enum VersionCompatibilityStatus
{
    /// <summary>Client and server are compatible; no special action needed.</summary>
    Ok = 0,

    /// <summary>
    /// A client update is recommended.
    /// </summary>
    Recommended = 1,

    /// <summary>
    /// A client update is required.
    /// </summary>
    Required = 2,

    /// <summary>
    /// Compatibility could not be determined yet.
    /// </summary>
    Unknown = 3,
}
