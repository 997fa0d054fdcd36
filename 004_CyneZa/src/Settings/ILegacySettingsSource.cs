namespace CyneZa.Settings;

/// <summary>The settings as kept by earlier versions.</summary>
public interface ILegacySettingsSource
{
    /// <summary>
    /// Every value comes back as a string, and any typing is left to the caller.
    /// </summary>
    IReadOnlyDictionary<string, string> ReadAppSettings();

    void RemoveAppSettings();
}
