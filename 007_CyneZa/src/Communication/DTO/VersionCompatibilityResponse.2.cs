namespace CyneZa.Communication.DTO;

/// <summary>
/// Version compatibility types returned by the server
/// </summary>
public static class VersionCompatibilityType
{
    public const string Ok = "ok";
    public const string Recommended = "recommended_update";
    public const string Required = "required_update";
}

/// <summary>
/// Response model for version compatibility check endpoint
/// </summary>
public class VersionCompatibilityResponse
{
    /// <summary>
    /// Compatibility type: "ok", "recommended_update", or "required_update"
    /// </summary>
    public string Type { get; set; } = VersionCompatibilityType.Ok;

    /// <summary>
    /// Localization key for the notification title (null if type is "ok")
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// Localization key for the notification message (null if type is "ok")
    /// </summary>
    public string? Message { get; set; }
}
