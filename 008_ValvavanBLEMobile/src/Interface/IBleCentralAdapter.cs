/*
 * Defines the central-role Bluetooth LE contract over Plugin.BLE. Callers initialize it, scan with
 * filter options, and connect or disconnect IDevice instances. Discoveries, disconnects,
 * connection losses and scan timeouts come back through events rather than return values.
 */
using Valvavan.BLE.Mobile.Helpers;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IBleCentralAdapter
    {
        Task InitializeAsync(CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();

        bool IsAvailable { get; }
        bool IsOn { get; }

        event EventHandler<IDevice> DeviceDiscovered;
        event EventHandler<IDevice> DeviceDisconnected;
        /// <summary>
        /// Unlike DeviceDisconnected, which passes only the IDevice, this event carries
        /// Plugin.BLE's DeviceConnectionLostEventArgs.
        /// </summary>
        event EventHandler<DeviceConnectionLostEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;

        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, CancellationToken cancellationToken = default);
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device, CancellationToken cancellationToken = default);
    }
}
