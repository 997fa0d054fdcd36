using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Helpers;
using CyneZa.Utils;

namespace CyneZa.Modules.Ble
{
    /// <summary>
    /// Keeps the BLE workstation-unlock markers in step with the link: the markers of a workstation are cleared once it
    /// can log on again and once its link drops.
    /// </summary>
    public sealed class BleWorkstationUnlockMarkerCoordinator
    {
        public BleWorkstationUnlockMarkerCoordinator(BluetoothService bluetoothService)
        {
            bluetoothService.CanLogonChanged += OnCanLogonChanged;
            bluetoothService.DeviceDisconnected += OnDeviceDisconnected;
        }

        private static void OnCanLogonChanged(object? sender, CanLogonChangedEventArgs e)
        {
            if (e.CanLogon)
                BleWorkstationUnlockMarker.ClearAllForWorkstation(e.WorkstationId.ToString());
        }

        private static void OnDeviceDisconnected(object? sender, Guid workstationId)
        {
            BleWorkstationUnlockMarker.ClearAllForWorkstation(workstationId.ToString());
        }
    }
}
