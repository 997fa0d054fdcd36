namespace Communication
{
    /// <summary>
    /// Imported with <c>using static</c> by InterfaceSettingsViewModel; it uses none of its members yet.
    /// </summary>
    public static class Constants
    {
    }
}
