/*
 * Exposes the Bluetooth radio's on/off state as a property and pushes changes through
 * StateChanged.
 */
using Valvavan.BLE.Mobile.Helpers;

namespace Valvavan.BLE.Mobile.Interface
{
    public interface IBluetoothRadioMonitor
    {
        event EventHandler<BluetoothRadioStateChangedEventArgs> StateChanged;
        bool IsBluetoothOn { get; }
    }
}
