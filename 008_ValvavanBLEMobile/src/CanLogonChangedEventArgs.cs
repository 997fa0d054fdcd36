using System;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Carries CanLogon property change from scanned device
    /// </summary>
    public class CanLogonChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Workstation ID
        /// </summary>
        public Guid WorkstationId { get; }

        /// <summary>
        /// CanLogon property
        /// </summary>
        public bool CanLogon { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workstationId">Workstation ID</param>
        /// <param name="canLogon">Can logon or not</param>
        public CanLogonChangedEventArgs(Guid workstationId, bool canLogon)
        {
            // The workstation ID is paired with the CanLogon value, so listeners can tell which
            // scanned workstation changed.
            WorkstationId = workstationId;
            CanLogon = canLogon;
        }
    }
}
