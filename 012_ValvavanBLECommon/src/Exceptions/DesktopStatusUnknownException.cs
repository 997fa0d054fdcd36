using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when the workstation is connected but has not reported whether it can log on
    /// </summary>
    public class DesktopStatusUnknownException : Exception
    {
        public DesktopStatusUnknownException(Guid workstationId)
            : base($"Workstation {workstationId} did not report its desktop status")
        {
        }
    }
}
