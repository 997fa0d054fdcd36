/*
 * Carries a DeviceState to event handlers, set once at construction.
 */
using System;

namespace Valvavan.SDK.Communication.Device
{
    public class DeviceStateEventArgs : EventArgs
    {
        public DeviceState State { get; }

        public DeviceStateEventArgs(DeviceState state)
        {
            State = state;
        }
    }
}
