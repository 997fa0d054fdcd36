using Android.Bluetooth;
using Android.Content;
using Valvavan.BLE.Mobile.Helpers;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using System;

namespace CyneZa.Platforms.Android.Services
{
    /// <summary>
    /// Android Bluetooth radio state monitor driven by the system Bluetooth state broadcast.
    /// </summary>
    public sealed class BluetoothRadioMonitor : IBluetoothRadioMonitor, IDisposable
    {
        // ===== DEPENDENCY INJECTION STATE =====
        private readonly IBleCentralAdapter _adapter;
        private readonly ILogger<BluetoothRadioMonitor> _logger;

        // Last state that we have published.
        private bool _lastSnapshot;

        // ===== ANDROID BROADCAST RECEIVER STATE =====
        private readonly Context _androidContext;
        private BluetoothStateBroadcastReceiver _androidReceiver;

        /// <inheritdoc />
        public event EventHandler<BluetoothRadioStateChangedEventArgs> StateChanged;

        /// <inheritdoc />
        public bool IsBluetoothOn => _adapter.IsAvailable && _adapter.IsOn;

        public BluetoothRadioMonitor(IBleCentralAdapter adapter, ILogger<BluetoothRadioMonitor> logger)
        {
            _adapter = adapter;
            _logger = logger;

            // Seeds the snapshot with the state at construction, so the first broadcast only
            // raises StateChanged if the radio really differs from that start value.
            _lastSnapshot = IsBluetoothOn;

            // The application context is used rather than an activity, so the receiver outlives
            // any one screen until Dispose unregisters it.
            _androidContext = global::Android.App.Application.Context;
            RegisterAndroidReceiver();
        }

        public void Dispose()
        {
            if (_androidReceiver != null)
            {
                try
                {
                    // Unregistering a receiver that is no longer registered throws; that is logged
                    // at debug level and the field is still cleared, so a second Dispose does
                    // nothing.
                    _androidContext.UnregisterReceiver(_androidReceiver);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Unregister Bluetooth receiver");
                }
                _androidReceiver = null;
            }
        }

        /// <summary>
        /// Re-reads the current BLE state and, if it differs from what was last
        /// published, fires <see cref="StateChanged"/>.
        /// </summary>
        private void InvokeStateChangedIfChanged()
        {
            // One broadcast arrives for each intermediate step such as turning on or turning off;
            // comparing with the last published value collapses them so subscribers see only real
            // on/off flips.
            var isOn = IsBluetoothOn;
            if (isOn == _lastSnapshot)
                return;

            _lastSnapshot = isOn;

            _logger.LogInformation("Bluetooth radio state changed: {IsOn}", isOn);
            StateChanged?.Invoke(this, new BluetoothRadioStateChangedEventArgs(isOn));
        }

        // ===================== ANDROID BROADCAST RECEIVER =====================

        private void RegisterAndroidReceiver()
        {
            _androidReceiver = new BluetoothStateBroadcastReceiver(InvokeStateChangedIfChanged);
            var filter = new IntentFilter(BluetoothAdapter.ActionStateChanged); // "android.bluetooth.adapter.action.STATE_CHANGED"

            // From API 33 a runtime receiver must say whether it is exported; NotExported keeps
            // other apps from sending this broadcast to it.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
                _androidContext.RegisterReceiver(_androidReceiver, filter, ReceiverFlags.NotExported);
            else
                _androidContext.RegisterReceiver(_androidReceiver, filter);
        }

        /// <summary>
        /// Plain Android BroadcastReceiver; invokes the provided action on every
        /// ACTION_STATE_CHANGED broadcast regardless of old/new transition value
        /// (the monitor just re-reads current state once).
        /// </summary>
        private sealed class BluetoothStateBroadcastReceiver : BroadcastReceiver
        {
            private readonly Action _onChanged;

            public BluetoothStateBroadcastReceiver(Action onChanged)
                => _onChanged = onChanged;

            public override void OnReceive(Context context, Intent intent)
            {
                // Guards against any other intent reaching this receiver, including a null one.
                if (intent?.Action == BluetoothAdapter.ActionStateChanged)
                    _onChanged();
            }
        }
    }
}
