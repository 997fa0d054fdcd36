namespace CyneZa.Models;

/// <summary>
/// Specifies the method of PC unlock.
/// </summary>
public enum UnlockMethod
{
    /// <summary>
    /// PC unlock is performed via Bluetooth.
    /// </summary>
    Bluetooth,

    /// <summary>
    /// PC unlock is performed via the server.
    /// </summary>
    Server,

    /// <summary>
    /// No PC unlock method is specified.
    /// </summary>
    None,
}
