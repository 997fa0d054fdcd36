namespace Valvavan.BLE.Mobile;

/// <summary>
/// Event arguments for CanLogon property change notifications
/// </summary>
public class CanLogonChangedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the ID of the workstation (device UUID)
    /// </summary>
    public Guid WorkstationId { get; }

    /// <summary>
    /// Gets whether logon is allowed
    /// </summary>
    public bool CanLogon { get; }

    /// <summary>
    /// Creates a new instance of CanLogonChangedEventArgs
    /// </summary>
    /// <param name="workstationId">Workstation ID (device UUID)</param>
    /// <param name="canLogon">Whether logon is allowed</param>
    public CanLogonChangedEventArgs(Guid workstationId, bool canLogon)
    {
        WorkstationId = workstationId;
        CanLogon = canLogon;
    }
}
