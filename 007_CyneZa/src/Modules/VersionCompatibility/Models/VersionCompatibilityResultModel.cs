/*
 * Combines the app version, one overall status and the per-server results, with a check time.
 */
using CyneZa.Communication.DTO;

namespace CyneZa.Modules.VersionCompatibility.Models;

public class VersionCompatibilityResultModel
{
    public string AppVersion { get; set; } = string.Empty;

    public VersionCompatibilityStatus AggregatedCompatibilityStatus { get; set; }

    /// <summary>
    /// Starts as an empty list, so reading it before results are added does not give null.
    /// </summary>
    public List<ServerVersionCompatibilityResultModel> ServerResults { get; set; } = new();

    public DateTime CheckedAtUtc { get; set; }
}
