namespace Valvavan.BLE.Mobile;

/// <summary>
/// Represents device availability status
/// </summary>
public class DeviceAvailability
{
    /// <summary>
    /// Gets the device ID (from device UUID)
    /// </summary>
    public Guid DeviceId { get; set; }

    /// <summary>
    /// Gets whether device is available
    /// </summary>
    public bool IsAvailable { get; set; }

    /// <summary>
    /// Gets last reported RSSI
    /// </summary>
    public int Rssi { get; set; }

    /// <summary>
    /// Gets last seen timestamp
    /// </summary>
    public DateTime LastSeen { get; set; }

    public Guid BleDeviceId { get; set; }

    public string DeviceName { get; set; } = string.Empty;

    /// <summary>
    /// Creates a new instance of DeviceAvailability
    /// </summary>
    /// <param name="deviceId">Device ID</param>
    public DeviceAvailability(Guid deviceId)
    {
        DeviceId = deviceId;
        IsAvailable = false;
        Rssi = 0;
        LastSeen = DateTime.MinValue;
    }

    /// <summary>
    /// Checks if availability report is expired
    /// </summary>
    /// <param name="timeout">Timeout period</param>
    /// <returns>True if report is expired</returns>
    public bool IsExpired(TimeSpan timeout)
    {
        return DateTime.UtcNow - LastSeen > timeout;
    }

    /// <summary>
    /// Updates availability status
    /// </summary>
    public void UpdateAvailability(int rssi, string deviceName, Guid bleDeviceId)
    {
        IsAvailable = true;
        Rssi = rssi;
        LastSeen = DateTime.UtcNow;
        DeviceName = deviceName;
        BleDeviceId = bleDeviceId;
    }

    /// <summary>
    /// Marks device as unavailable
    /// </summary>
    public void MarkUnavailable()
    {
        IsAvailable = false;
    }
}
