/*
 * Turns a compatibility status into a lowercase string, with fixed text for three statuses.
 */
using CyneZa.Communication.DTO;

namespace CyneZa.Modules.VersionCompatibility;

public static class VersionCompatibilityStatusExtensions
{
    public static string ToServerString(this VersionCompatibilityStatus status)
    {
        // Any other value falls back to its enum name lowercased with the invariant culture, so it
        // never throws.
        return status switch
        {
            VersionCompatibilityStatus.Ok => "ok",
            VersionCompatibilityStatus.Recommended => "recommended_update",
            VersionCompatibilityStatus.Required => "required_update",
            _ => status.ToString().ToLowerInvariant()
        };
    }
}
