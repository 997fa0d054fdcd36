namespace Valvavan.BLE.Mobile;

/// <summary>
/// Event arguments for device availability change notifications
/// </summary>
public class DeviceAvailabilityEventArgs : EventArgs
{
    /// <summary>
    /// Gets the ID of the device (from device UUID)
    /// </summary>
    public Guid DeviceId { get; }

    /// <summary>
    /// Gets whether device is available
    /// </summary>
    public bool IsAvailable { get; }

    /// <summary>
    /// Gets last reported RSSI
    /// </summary>
    public int Rssi { get; }

    /// <summary>
    /// Gets last seen timestamp
    /// </summary>
    public DateTime LastSeen { get; }

    /// <summary>
    /// Creates a new instance of DeviceAvailabilityEventArgs
    /// </summary>
    public DeviceAvailabilityEventArgs(Guid deviceId, bool isAvailable, int rssi, DateTime lastSeen)
    {
        DeviceId = deviceId;
        IsAvailable = isAvailable;
        Rssi = rssi;
        LastSeen = lastSeen;
    }

    /// <summary>
    /// Creates a new instance from DeviceAvailability object
    /// </summary>
    public DeviceAvailabilityEventArgs(DeviceAvailability availability)
    {
        DeviceId = availability.DeviceId;
        IsAvailable = availability.IsAvailable;
        Rssi = availability.Rssi;
        LastSeen = availability.LastSeen;
    }
}
