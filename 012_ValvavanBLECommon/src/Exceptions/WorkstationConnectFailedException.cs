using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when the BLE connection to the workstation could not be made
    /// </summary>
    public class WorkstationConnectFailedException : Exception
    {
        public WorkstationConnectFailedException() : base("Failed to connect to the workstation")
        {
        }
    }
}
