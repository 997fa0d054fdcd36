// Stands in for the iOS BluetoothRadioMonitor (a CBCentralManager whose UpdatedState callback
// re-reads the adapter): here the adapter's state is re-read once a second, and a change is raised
// on the main thread, as CoreBluetooth delivers it.
using Valvavan.BLE.Mobile.Helpers;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.StandIns
{
    public sealed class BluetoothRadioMonitorStandIn : IBluetoothRadioMonitor, IDisposable
    {
        private readonly IBleCentralAdapter _adapter;
        private readonly ILogger<BluetoothRadioMonitorStandIn> _logger;
        private readonly Timer _observer;
        private bool _lastSnapshot;

        public event EventHandler<BluetoothRadioStateChangedEventArgs> StateChanged;

        public bool IsBluetoothOn => _adapter.IsAvailable && _adapter.IsOn;

        public BluetoothRadioMonitorStandIn(IBleCentralAdapter adapter, ILogger<BluetoothRadioMonitorStandIn> logger)
        {
            _adapter = adapter;
            _logger = logger;
            _lastSnapshot = IsBluetoothOn;
            _observer = new Timer(_ =>
            {
                if (IsBluetoothOn != _lastSnapshot)
                    MainThread.BeginInvokeOnMainThread(InvokeStateChangedIfChanged);
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public void Dispose() => _observer.Dispose();

        private void InvokeStateChangedIfChanged()
        {
            bool isOn = IsBluetoothOn;
            if (isOn == _lastSnapshot)
                return;

            _lastSnapshot = isOn;
            _logger.LogInformation("Bluetooth radio state changed: {IsOn}", isOn);
            StateChanged?.Invoke(this, new BluetoothRadioStateChangedEventArgs(isOn));
        }
    }
}
