/*
 * Holds the compatibility status found for one server address and when it was checked.
 */
using CyneZa.Communication.DTO;

namespace CyneZa.Modules.VersionCompatibility.Models;

public class ServerVersionCompatibilityResultModel
{
    public string ServerUrl { get; set; } = string.Empty;

    public VersionCompatibilityStatus Status { get; set; }

    public DateTime CheckedAtUtc { get; set; }
}
