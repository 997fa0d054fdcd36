/*
 * Clears the stored unlock markers for a workstation when the Bluetooth service reports that the
 * workstation can log on, or that its device disconnected. In both cases the workstation GUID is
 * passed on as a string.
 */
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Helpers;
using CyneZa.Utils;

namespace CyneZa.Modules.Ble
{
    public sealed class BleWorkstationUnlockMarkerCoordinator
    {
        public BleWorkstationUnlockMarkerCoordinator(BluetoothService bluetoothService)
        {
            bluetoothService.CanLogonChanged += OnCanLogonChanged;
            bluetoothService.DeviceDisconnected += OnDeviceDisconnected;
        }

        private static void OnCanLogonChanged(object sender, CanLogonChangedEventArgs e)
        {
            // A false CanLogon leaves the markers in place.
            if (e.CanLogon)
                BleWorkstationUnlockMarker.ClearAllForWorkstation(e.WorkstationId.ToString());
        }

        private static void OnDeviceDisconnected(object sender, Guid workstationId)
            => BleWorkstationUnlockMarker.ClearAllForWorkstation(workstationId.ToString());
    }
}
