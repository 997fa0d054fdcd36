using System;
namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Thrown when Bluetooth permissions are not granted
    /// </summary>
    public class BluetoothPermissionException : Exception
    {
        public BluetoothPermissionException()
            : base("Bluetooth permission was not granted by the user") { }
    }
}
