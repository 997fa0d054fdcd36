using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when Bluetooth is not available on the device
    /// </summary>
    public class BluetoothNotAvailableException : Exception
    {
        /// <summary>
        /// Message is fixed; no inner exception is carried.
        /// </summary>
        public BluetoothNotAvailableException() : base("Bluetooth is not available on this device")
        {
        }
    }
}
