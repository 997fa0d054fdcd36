using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when a BLE operation does not complete within its timeout
    /// </summary>
    public class BleOperationTimeoutException : TimeoutException
    {
        public BleOperationTimeoutException(string operation, string message) : base(message)
        {
        }
    }
}
