/*
 * Wraps one Plugin.BLE IDevice with its name, signal strength, state and two identifiers, and must
 * be disposed because it extends IDisposable. Incoming data arrives through DataReceived, while
 * sends and reads are explicit async calls.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IBleDevice : IDisposable
    {
        IDevice Device { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        bool IsConnected { get; }
        Guid BleDeviceId { get; }
        string DeviceId { get; }

        event EventHandler<BleDeviceDataReceivedEventArgs> DataReceived;
        /// <summary>
        /// Takes a device id string in addition to the wrapped device and reports the outcome as a
        /// bool.
        /// </summary>
        Task<bool> SendAsync(string deviceId, byte[] data);
        Task<byte[]> ReadCharacteristicAsync(CancellationToken cancellationToken = default);
        Task<int> UpdateRssiAsync();
        bool RequestLowPowerConnectionInterval();
    }
}
