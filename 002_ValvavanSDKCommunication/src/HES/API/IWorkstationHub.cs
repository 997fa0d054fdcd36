using Valvavan.SDK.Communication.HES.Client;
using Valvavan.SDK.Communication.HES.DTO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.HES.API
{
    /// <summary>
    /// "Workstation API" - methods invoked from the client-side to a server-side.
    /// </summary>
    public interface IWorkstationHub
    {
        /// <summary>
        /// Registers workstation information maintained by client.
        /// Subsequent requests related to that workstation don't require passing workstation ID.
        /// </summary>
        [Obsolete("Use instead Web API method")]
        Task<HesResponse> RegisterWorkstationInfo(WorkstationInfoDTO dto);

        /// <summary>
        /// Updates Workstation Alarm state. Returns authentication error if workstation is not registered. 
        /// </summary>
        Task<HesResponse> UpdateAlarmState(bool isAlarmTurnedOn);

        /// <summary>
        /// Sends events to the server. Server will add date, memo and type to events.
        /// </summary>
        Task<HesResponse> SaveClientEvents(WorkstationEventDTO[] workstationEventsDto);

        /// <summary>
        /// Returns information about HW Vault by RFID card number associated with it.
        /// </summary>
        Task<HesResponse<HwVaultShortInfoFromHesDTO>> GetHwVaultInfoByRfid(string rfid);
        /// <summary>
        /// Returns information about HW Vault by MAC address.
        /// </summary>
        Task<HesResponse<HwVaultShortInfoFromHesDTO>> GetHwVaultInfoByMac(string mac);

        /// <summary>
        /// Returns information about HW Vault owner and user accounts by SerialNo.
        /// </summary>
        Task<HesResponse<HwVaultShortInfoFromHesDTO>> GetHwVaultInfoBySerialNo(string serialNo);

        /// <summary>
        /// Updates info for HW Vault associated with the workstation.
        /// Returns authentication error if workstation is not registered. 
        /// </summary>
        Task<HesResponse<HwVaultInfoFromHesDTO>> UpdateHwVaultProperties(HwVaultInfoFromClientDTO dto, bool returnInfo = false);

        /// <summary>
        /// Updates info for HW Vault status associated with the workstation.
        /// Returns authentication error if workstation is not registered. 
        /// </summary>
        Task<HesResponse<HwVaultInfoFromHesDTO>> UpdateHwVaultStatus(HwVaultInfoFromClientDTO dto);

        /// <summary>
        /// Marks HW Vault as requiring authentification.
        /// The only property set on the client-side is SerialNo.
        /// </summary>
        Task<HesResponse> AuthHwVault(string serialNo);

        /// <summary>
        /// Requests latest device access profile. Server returns all or only enterprise accounts.
        /// </summary>
        Task<HesResponse> UpdateHwVaultAccounts(string serialNo, bool onlyOsAccounts);

        /// <summary>
        /// Returns new licenses for HW Vault that needs to be imported.
        /// Licenses are sent only for users that are assigned to the Workstation and have current HW Vault.
        /// </summary>
        Task<HesResponse<System.Collections.Generic.IList<HwVaultLicenseDTO>>> GetNewHwVaultLicenses(string vaultId);

        /// <summary>
        /// After license has been applied to the HW Vault, this method must be invoked.
        /// </summary>
        Task<HesResponse> HwVaultLicenseApplied(string vaultId, string licenseId);

        /// <summary>
        /// Returns all licenses that HW Vault has.
        /// </summary>
        Task<HesResponse<System.Collections.Generic.IList<HwVaultLicenseDTO>>> GetHwVaultLicenses(string vaultId);

        /// <summary>
        /// Sends client message to the specified (by id) user device (or devices if user has several ones).
        /// Returns error if user don't have any device (including disconnected ones).
        /// </summary>
        Task<HesResponse> SendMessage(string recipientId, object message);

        /// <summary>
        /// The vault is chosen by serialNo. storageUpdateCounter is a byte, so only 0 to 255 can be
        /// sent, and a wider counter must be brought into that range before the call. The reply is
        /// a HesResponse without payload.
        /// </summary>
        Task<HesResponse> CreateHwVaultBackup(string serialNo, byte storageUpdateCounter);

        /// <summary>
        /// Returns a bare HesResponse with no payload, so the restored accounts are not carried in
        /// the reply; the caller sees only success or error.
        /// </summary>
        Task<HesResponse> RestoreAccountsFromBackup(string serialNo);

        /// <summary>
        /// Keyed by serial number, like GetCompleteSerialNo, while the license methods take
        /// vaultId. The payload is a list of workstation id strings.
        /// </summary>
        Task<HesResponse<IList<string>>> GetConnectedWorkstationIds(string serialNo);

        /// <summary>
        /// If Key algoritm enforcement is on, Workstation will check SerialNumber given by Vaults. If serial number seems to be short, it will request complete serialNumber
        /// </summary>
        /// <param name="shortSerialNo"></param>
        /// <returns>List of full serialNumbers. One per user</returns>
        Task<HesResponse<IList<string>>> GetCompleteSerialNo(string shortSerialNo);

        /// <summary>
        /// Updates password editing time for unlock account
        /// Returns BadRequest if password is not updatable
        /// </summary>
        Task<HesResponse> UpdatePasswordEditingTime(string hwVaultId, byte[] storageIdData, DateTime updatedTime);
        /// <summary>
        /// Settings are looked up by domainName rather than by workstation or vault. The payload is
        /// a WorkstationPasswordlessLogonSettingsDTO inside the HesResponse.
        /// </summary>
        Task<HesResponse<WorkstationPasswordlessLogonSettingsDTO>> GetWorkstationPasswordlessLogonSettings(string domainName);
    }
}
