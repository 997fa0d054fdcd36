/*
 * Abstracts the BLE central role: radio state, service-filtered scanning, discovery and
 * disconnection events, and connecting to discovered or previously known devices.
 */
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IBleCentralAdapter
    {
        bool IsAvailable { get; }
        bool IsOn { get; }
        event EventHandler<IDevice> DeviceDiscovered;
        event EventHandler<IDevice> DeviceDisconnected;
        event EventHandler<IDevice> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;

        Task InitializeAsync(CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns no result; callers read the passed device's State afterwards to learn whether it
        /// connected.
        /// </summary>
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters);
        /// <summary>
        /// Connects by a stored plugin device id without a scan; WorkstationConnectionProc limits
        /// it to 2 seconds and checks the returned State.
        /// </summary>
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }
}
