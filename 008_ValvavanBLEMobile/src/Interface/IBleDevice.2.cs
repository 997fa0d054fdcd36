/*
 * Wraps one BLE peripheral: its plugin device, identity and link state, a DataReceived event for
 * incoming bytes, and calls to send, read a characteristic and refresh RSSI; owners dispose it.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IBleDevice : IDisposable
    {
        // BLE device properties
        IDevice Device { get; }
        string Name { get; }
        int Rssi { get; }
        Plugin.BLE.Abstractions.DeviceState State { get; }
        bool IsConnected { get; }
        Guid BleDeviceId { get; } // GUID of the BLE Plugin device
        string DeviceId { get; }

        // Events
        event EventHandler<BleDeviceDataReceivedEventArgs> DataReceived;

        // Methods
        Task<bool> SendAsync(string deviceId, byte[] data);
        Task<byte[]> ReadCharacteristicAsync();
        Task<int> UpdateRssiAsync();
    }
}
