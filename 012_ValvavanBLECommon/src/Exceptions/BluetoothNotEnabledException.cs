using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when Bluetooth is not enabled on the device
    /// </summary>
    public class BluetoothNotEnabledException : Exception
    {
        /// <summary>
        /// Message is fixed and carries no inner exception.
        /// </summary>
        public BluetoothNotEnabledException() : base("Bluetooth is not enabled on this device")
        {
        }
    }
}
