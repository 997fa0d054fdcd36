/*
 * Carries a FwWipeStatus value to event handlers, set once in the constructor.
 */
using System;

namespace Valvavan.SDK.Communication.Device
{
    public class WipeFinishedEventtArgs : EventArgs
    {
        public FwWipeStatus Status { get; }
        public WipeFinishedEventtArgs(FwWipeStatus status)
        {
            Status = status;
        }
    }
}
