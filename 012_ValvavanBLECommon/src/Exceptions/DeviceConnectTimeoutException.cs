using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when the connection to a found workstation is not set up within the connect deadline
    /// </summary>
    public class DeviceConnectTimeoutException : TimeoutException
    {
        public DeviceConnectTimeoutException(Guid workstationId, TimeSpan deadline)
            : base($"Connection to workstation {workstationId} did not complete within {deadline.TotalSeconds:0.###} seconds")
        {
        }
    }
}
