/*
 * Writes bytes with or without response; OnWritten and OnInterrupted register callbacks and return
 * an IDisposable for each registration.
 */
using System;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IGattWriteChannel
    {
        void Write(byte[] data, bool withResponse);
        IDisposable OnWritten(Action<Guid, int> handler);
        IDisposable OnInterrupted(Action handler);
    }
}
