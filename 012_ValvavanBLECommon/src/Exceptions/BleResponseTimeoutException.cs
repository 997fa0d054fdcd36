using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when the peer does not answer a BLE request in time
    /// </summary>
    public class BleResponseTimeoutException : TimeoutException
    {
        public BleResponseTimeoutException() : base("No response from the device in time")
        {
        }
    }
}
