/*
 * Carries a FingerprintState to event handlers, set once at construction.
 */
using System;

namespace Valvavan.SDK.Communication.Device
{
    public class FingerprintStateEventArgs : EventArgs
    {
        public FingerprintState State { get; }
        public FingerprintStateEventArgs(FingerprintState state)
        {
            State = state;
        }
    }
}
