/*
 * DeviceStateChanged passes a DeviceState directly as its event argument.
 */
using Valvavan.SDK.Communication.Device;
using System;

namespace Valvavan.SDK.Communication
{
    public interface IRemoteEvents
    {
        event EventHandler<DeviceState> DeviceStateChanged;
    }
}
