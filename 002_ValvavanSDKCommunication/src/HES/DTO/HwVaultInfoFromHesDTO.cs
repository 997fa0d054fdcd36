/*
 * Holds vault details returned by the server: owner name and email, the vault's MAC, serial number
 * and RFID, and flags telling the client which updates are pending, such as license, state,
 * accounts or restore from backup.
 */
namespace Valvavan.SDK.Communication.HES.DTO
{
    public class HwVaultInfoFromHesDTO
    {
        public string OwnerName { get; set; }
        public string OwnerEmail { get; set; }
        public string VaultMac { get; set; }
        public string VaultSerialNo { get; set; }
        public string VaultRfid { get; set; }
        public bool NeedUpdateLicense { get; set; }
        public bool NeedStateUpdate { get; set; }
        public bool NeedUpdateOSAccounts { get; set; }
        public bool NeedUpdateNonOSAccounts { get; set; }
        public bool NeedRestoreFromBackup { get; set; }
    }
}
