using System;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Carries Bluetooth radio state changes.
    /// </summary>
    public sealed class BluetoothRadioStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// True when the Bluetooth radio is powered on.
        /// </summary>
        public bool IsOn { get; }

        /// <summary>
        /// The state is fixed at construction, so one instance describes one change.
        /// </summary>
        public BluetoothRadioStateChangedEventArgs(bool isOn)
        {
            IsOn = isOn;
        }
    }
}
