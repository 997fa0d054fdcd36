using System;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Carries one value received from a BLE device.
    /// </summary>
    public class BleDeviceDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Device the data came from
        /// </summary>
        public string DeviceId { get; }

        /// <summary>
        /// Received bytes
        /// </summary>
        public byte[] Data { get; }

        public BleDeviceDataReceivedEventArgs(string deviceId, byte[] data)
        {
            DeviceId = deviceId;
            Data = data;
        }
    }
}
