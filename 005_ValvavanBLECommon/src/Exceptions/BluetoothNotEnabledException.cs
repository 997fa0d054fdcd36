using System;
namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Thrown when Bluetooth is not enabled on the device
    /// </summary>
    public class BluetoothNotEnabledException : Exception
    {
        public BluetoothNotEnabledException()
            : base("Bluetooth is not enabled on this device") { }
    }
}
