/*
 * Event data holding a single ConnectionState, which is fixed at construction and read-only
 * afterwards.
 */
using System;

namespace Valvavan.SDK.Communication.Connection
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState state)
        {
            State = state;
        }

        public ConnectionState State { get; }
    }

}
