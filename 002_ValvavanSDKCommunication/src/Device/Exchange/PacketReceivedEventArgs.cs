/*
 * Event data holding a received byte array, set once at construction.
 */
using Valvavan.SDK.Communication.BLE;
using System;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    public class PacketReceivedEventArgs : EventArgs
    {
        public PacketReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
        public byte[] Data { get; }
    }
}
