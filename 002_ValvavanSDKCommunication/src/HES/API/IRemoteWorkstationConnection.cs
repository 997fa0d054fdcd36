using Valvavan.SDK.Communication.HES.DTO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.HES.API
{
    /// <summary>
    /// "Workstation API" - methods invoked from server-side to the client-side.
    /// </summary>
    public interface IRemoteWorkstationConnection
    {
        /// <summary>
        /// Server requests to establish a remote connection to a specific HW Vault.
        /// Client must establish a connection and return to server with a [ClientMethod("EstablishRemoteDeviceConnectionResult")] call.
        /// The progress of connection establishment is reported with a series of calls to
        /// [ClientMethod("EstablishRemoteDeviceConnectionUpdate")].
        /// </summary>
        Task EstablishRemoteHwVaultConnection(string serialNo, byte channelNo);

        /// <summary>
        /// Server requests to update proximity settings of all connected HW Vaults.
        /// </summary>
        Task UpdateProximitySettings(IReadOnlyList<HwVaultProximitySettingsDTO> proximitySettings);

        /// <summary>
        /// Server requests to update RFID indicator state of all connected HW Vaults.
        /// </summary>
        Task UpdateRFIDIndicatorState(bool isEnabled);

        /// <summary>
        /// Server notifies client that its status was changed to "unapproved".
        /// </summary>
        Task WorkstationUnapproved();

        /// <summary>
        /// Server notifies client that its status was changed to "approved".
        /// </summary>
        Task WorkstationApproved();

        /// <summary>
        /// Server notifies client that HW Vault should be locked when disconnected.
        /// </summary>
        Task LockHwVaultStorage(string serialNo);

        /// <summary>
        /// Server notifies client that HW Vault is no longer should be locked.
        /// </summary>
        Task LiftHwVaultStorageLock(string serialNo);

        /// <summary>
        /// Server request Workstation alarm state.
        /// </summary>
        Task SetAlarmState(bool isEnabled);

        /// <summary>
        /// Server message
        /// </summary>
        Task ReceiveMessage(object message);
    }
}
