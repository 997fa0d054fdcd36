/*
 * Event data reporting whether the Bluetooth radio is now on.
 */
using System;

namespace Valvavan.BLE.Mobile.Helpers;

public sealed class BluetoothRadioStateChangedEventArgs : EventArgs
{
    public bool IsOn { get; }

    public BluetoothRadioStateChangedEventArgs(bool isOn)
    {
        IsOn = isOn;
    }
}
