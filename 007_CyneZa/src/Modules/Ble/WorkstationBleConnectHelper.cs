/*
 * Connects to a workstation over BLE using the BLE device id last stored under the workstation's
 * Guid string, which may be null. The id is stored again only when the connection reports
 * IsConnected.
 */
using CyneZa.Interfaces.Services;
using Valvavan.BLE.Mobile;

namespace CyneZa.Modules.Ble;

/// <summary>Shared connect path: <see cref="Interfaces.Services.IWorkstationAccountsService.GetBleDeviceIdForWorkstationAsync"/>.</summary>
internal static class WorkstationBleConnectHelper
{
    public static async Task<BleWorkstationConnection> ConnectWithSavedBleDeviceIdAsync(
        BluetoothService bluetoothService,
        IWorkstationAccountsService workstationAccounts,
        Guid workstationId,
        CancellationToken cancellationToken = default)
    {
        string idForStorage = workstationId.ToString();
        Guid? saved = await workstationAccounts.GetBleDeviceIdForWorkstationAsync(idForStorage);
        BleWorkstationConnection connection = await bluetoothService.ConnectToWorkstationAsync(workstationId, saved, cancellationToken);
        // A failed attempt leaves the stored id as it was, so the next attempt passes the same id.
        if (connection.IsConnected)
            await workstationAccounts.SetBleDeviceIdForWorkstationAsync(idForStorage, connection.BleDeviceId);
        return connection;
    }
}
