using System;
namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Thrown when Bluetooth is not available on the device
    /// </summary>
    public class BluetoothNotAvailableException : Exception
    {
        public BluetoothNotAvailableException()
            : base("Bluetooth is not available on this device") { }
    }
}
