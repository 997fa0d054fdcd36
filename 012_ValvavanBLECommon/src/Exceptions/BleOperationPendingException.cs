using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when a BLE operation is refused because an earlier one of the same kind,
    /// abandoned after its timeout, is still running
    /// </summary>
    public class BleOperationPendingException : Exception
    {
        public BleOperationPendingException(string operation, TimeSpan pendingFor)
            : base($"The previous {operation} is still pending after {pendingFor.TotalMilliseconds:0} ms")
        {
        }
    }
}
