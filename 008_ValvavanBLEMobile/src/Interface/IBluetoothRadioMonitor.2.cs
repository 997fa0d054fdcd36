using System;
using Valvavan.BLE.Mobile.Helpers;

namespace Valvavan.BLE.Mobile.Interface
{
    /// <summary>
    /// Interface for monitoring Bluetooth adapter state
    /// </summary>
    public interface IBluetoothRadioMonitor
    {
        /// <summary>
        /// Gets whether Bluetooth is currently enabled
        /// </summary>
        bool IsBluetoothOn { get; }

        /// <summary>
        /// Event raised when Bluetooth state changes
        /// </summary>
        event EventHandler<BluetoothRadioStateChangedEventArgs>? StateChanged;
    }
}
