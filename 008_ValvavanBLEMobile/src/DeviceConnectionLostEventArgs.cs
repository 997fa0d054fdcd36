using System;
using Plugin.BLE.Abstractions.Contracts;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Carries information about connection to keepalive, wait connection timeout exceptions
    /// </summary>
    public class DeviceConnectionLostEventArgs : EventArgs
    {
        /// <summary>
        /// Device connection to which was lost
        /// </summary>
        public IDevice Device { get; }

        /// <summary>
        /// Lost connection reason
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">Device</param>
        /// <param name="reason">Lost connection reason</param>
        public DeviceConnectionLostEventArgs(IDevice device, string reason)
        {
            // Both values are stored as given, with no null check on either. Reason is free text.
            Device = device;
            Reason = reason;
        }
    }
}
