/*
 * Tracks whether a device counts as available from its latest BLE sighting, and carries a snapshot
 * of that state in event arguments. A new tracker starts unavailable with LastSeen at
 * DateTime.MinValue, so IsExpired is true for any ordinary timeout until UpdateAvailability stamps
 * the current UTC time. The event arguments keep four fields and leave out DeviceName and
 * BleDeviceId.
 */
using System;

namespace Valvavan.BLE.Mobile.Helpers
{
    /// <summary>
    /// Информация о доступности устройства
    /// </summary>
    public class DeviceAvailability
    {
        public Guid DeviceId { get; set; }
        public bool IsAvailable { get; set; }
        public int Rssi { get; set; }
        public DateTime LastSeen { get; set; }
        public string DeviceName { get; set; } = string.Empty;
        public Guid BleDeviceId { get; set; }

        public DeviceAvailability(Guid deviceId)
        {
            DeviceId = deviceId;
            IsAvailable = false;
            Rssi = 0;
            LastSeen = DateTime.MinValue;
        }

        /// <summary>
        /// Проверяет, устарела ли информация о доступности
        /// </summary>
        public bool IsExpired(TimeSpan timeout)
        {
            // LastSeen is set from UtcNow, so both sides are UTC: a device seen 12 s ago with a 10
            // s timeout counts as expired, and one seen 8 s ago does not.
            return DateTime.UtcNow - LastSeen > timeout;
        }

        /// <summary>
        /// Обновляет информацию о доступности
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
        /// Помечает устройство как недоступное
        /// </summary>
        public void MarkUnavailable()
        {
            // Rssi, LastSeen and the names stay as they were, so IsExpired still measures time
            // from the last sighting.
            IsAvailable = false;
        }
    }

    /// <summary>
    /// Аргументы события изменения доступности устройства
    /// </summary>
    public class DeviceAvailabilityEventArgs : EventArgs
    {
        public Guid DeviceId { get; }
        public bool IsAvailable { get; }
        public int Rssi { get; }
        public DateTime LastSeen { get; }

        public DeviceAvailabilityEventArgs(Guid deviceId, bool isAvailable, int rssi, DateTime lastSeen)
        {
            DeviceId = deviceId;
            IsAvailable = isAvailable;
            Rssi = rssi;
            LastSeen = lastSeen;
        }

        /// <summary>
        /// All four values are copied here, so later updates to the tracker do not change these
        /// arguments.
        /// </summary>
        public DeviceAvailabilityEventArgs(DeviceAvailability availability)
        {
            DeviceId = availability.DeviceId;
            IsAvailable = availability.IsAvailable;
            Rssi = availability.Rssi;
            LastSeen = availability.LastSeen;
        }
    }
}
