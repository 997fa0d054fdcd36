using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when Bluetooth permission is not granted
    /// </summary>
    public class BluetoothPermissionException : Exception
    {
        /// <summary>
        /// Message is fixed; no inner exception can be attached.
        /// </summary>
        public BluetoothPermissionException() : base("Bluetooth permission was not granted by the user")
        {
        }
    }
}
