using System;
namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Thrown when a target device cannot be found during scanning
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException()
            : base("Target device not found") { }

        public DeviceNotFoundException(string message)
            : base(message) { }
    }
}
