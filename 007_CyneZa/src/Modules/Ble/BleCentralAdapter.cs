using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace CyneZa.Modules.Ble
{
    /// <summary>
    /// The phone's BLE central over Plugin.BLE (CrossBluetoothLE.Current). The plugin adapter is
    /// taken only in InitializeAsync, after the Bluetooth permission was asked for.
    /// </summary>
    public sealed class BleCentralAdapter : IBleCentralAdapter
    {
        private readonly IBluetoothLE _bluetoothLE = CrossBluetoothLE.Current;
        private readonly object _sync = new object();
        private IAdapter _adapter;

        public bool IsAvailable => _bluetoothLE.IsAvailable;

        public bool IsOn => _bluetoothLE.IsOn;

        public event EventHandler<IDevice> DeviceDiscovered;
        public event EventHandler<IDevice> DeviceDisconnected;
        public event EventHandler<DeviceConnectionLostEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        private IAdapter Adapter => _adapter ?? throw new InvalidOperationException("BleCentralAdapter.InitializeAsync must be awaited first");

        public Task InitializeAsync(CancellationToken cancellationToken = default)
        {
            lock (_sync)
            {
                if (_adapter != null)
                    return Task.CompletedTask;

                var adapter = _bluetoothLE.Adapter;
                adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
                adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
                _adapter = adapter;
            }
            return Task.CompletedTask;
        }

        public Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, CancellationToken cancellationToken = default)
            => Adapter.StartScanningForDevicesAsync(scanFilterOptions, cancellationToken: cancellationToken);

        public Task StopScanningForDevicesAsync() => Adapter.StopScanningForDevicesAsync();

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters, CancellationToken cancellationToken = default)
            => Adapter.ConnectToDeviceAsync(device, connectParameters, cancellationToken);

        /// <summary>
        /// The plugin's disconnect takes no token; the token bounds how long it is waited for.
        /// </summary>
        public Task DisconnectDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
            => Adapter.DisconnectDeviceAsync(device).WaitAsync(cancellationToken);

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e) => DeviceDiscovered?.Invoke(this, e.Device);

        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e) => DeviceDisconnected?.Invoke(this, e.Device);

        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
            => DeviceConnectionLost?.Invoke(this, new DeviceConnectionLostEventArgs(e.Device, e.ErrorMessage));

        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e) => ScanTimeoutElapsed?.Invoke(this, e);
    }
}
