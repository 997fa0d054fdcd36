using System;
using CoreBluetooth;
using CoreFoundation;
using Foundation;
using Valvavan.BLE.Mobile.Helpers;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Platforms.iOS.Services;

/// <summary>
/// Bluetooth radio observer for the MAUI iOS application.
///
/// A dedicated CBCentralManager is created whose UpdatedState callback
/// re-reads the adapter state and raises StateChanged when the radio
/// switches between on and off.
/// </summary>
public sealed class BluetoothRadioMonitor : IBluetoothRadioMonitor, IDisposable
{
    private readonly IBleCentralAdapter _adapter;
    private readonly ILogger<BluetoothRadioMonitor> _logger;
    private bool _lastSnapshot;

    private CBCentralManager? _iosCentral;
    private IosCentralDelegate? _iosDelegate;

    public event EventHandler<BluetoothRadioStateChangedEventArgs>? StateChanged;

    public bool IsBluetoothOn => _adapter.IsAvailable && _adapter.IsOn;

    public BluetoothRadioMonitor(
        IBleCentralAdapter adapter,
        ILogger<BluetoothRadioMonitor> logger)
    {
        _adapter = adapter;
        _logger = logger;
        // The baseline is taken before the observer exists, so the first UpdatedState raises an
        // event only if the state differs from this reading.
        _lastSnapshot = IsBluetoothOn;

        RegisterIosObserver();
    }

    public void Dispose()
    {
        _iosCentral?.Dispose();
        _iosCentral = null;
        _iosDelegate = null;
    }

    private void InvokeStateChangedIfChanged()
    {
        bool isOn = IsBluetoothOn;
        // Several CoreBluetooth states all map to off, so moving between them raises no event.
        if (isOn == _lastSnapshot)
            return;

        _lastSnapshot = isOn;
        _logger.LogInformation("Bluetooth radio state changed: {IsOn}", isOn);
        StateChanged?.Invoke(this, new BluetoothRadioStateChangedEventArgs(isOn));
    }

    /// <summary>
    /// Creates a passive CBCentralManager instance configured purely as a
    /// radio-state observer. Runs on the main thread to satisfy CoreBluetooth
    /// platform requirements.
    /// </summary>
    private void RegisterIosObserver()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _iosDelegate = new IosCentralDelegate(InvokeStateChangedIfChanged);
            // A null queue makes CoreBluetooth deliver UpdatedState on the main queue, so the
            // snapshot check and StateChanged always run on the main thread.
            _iosCentral = new CBCentralManager(_iosDelegate, null);
        });
    }

    /// <summary>
    /// Lightweight CBCentralManagerDelegate that forwards state changes to the
    /// owning monitor. It does not start scanning or initiate connections.
    /// </summary>
    internal sealed class IosCentralDelegate : CBCentralManagerDelegate
    {
        private readonly Action _onUpdated;

        public IosCentralDelegate(Action onUpdated)
        {
            _onUpdated = onUpdated;
        }

        /// <summary>
        /// The central's own state is ignored; the callback only triggers a re-read through the
        /// adapter.
        /// </summary>
        public override void UpdatedState(CBCentralManager central) => _onUpdated();
    }
}
