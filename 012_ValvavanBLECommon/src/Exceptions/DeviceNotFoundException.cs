using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when a BLE device is not found during scanning
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException() : base("Target device not found")
        {
        }

        /// <summary>
        /// For callers that need to describe which device or search failed.
        /// </summary>
        public DeviceNotFoundException(string message) : base(message)
        {
        }
    }
}
