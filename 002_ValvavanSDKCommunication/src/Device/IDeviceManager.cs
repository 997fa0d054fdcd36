/*
 * Declares the device registry contract. Connect turns a ConnectionId into an IDevice, channels
 * are queried and added per device by a channel byte, and Disconnect, RemoveConnection and
 * DeleteBond act on a connection.
 */
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Valvavan.SDK.Communication.Device
{
    public interface IDeviceManager
    {
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;

        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        IReadOnlyList<IDevice> Devices { get; }
        IEnumerable<byte> GetAvailableChannels(IDevice device);
        IDevice AddDeviceChannel(IDevice device, byte channel);
        IRemoteDeviceProxy AddDeviceChannelProxy(IRemoteDeviceProxy deviceProxy, IDevice device, byte channel);
        Task<IDevice> Connect(ConnectionId connectionId);
        /// <summary>
        /// DeleteBond is overloaded to take either a ConnectionId or an IConnectionController.
        /// </summary>
        Task DeleteBond(ConnectionId connectionId);
        Task DeleteBond(IConnectionController connection);
        Task Disconnect(IConnectionController connection);
        Task RemoveConnection(IConnectionController connection);
        void RemoveDeviceChannel(IDevice device);
    }
}
