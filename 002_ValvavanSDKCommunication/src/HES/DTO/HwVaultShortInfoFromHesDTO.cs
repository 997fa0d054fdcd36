/*
 * Reduced form of the server's vault info: owner and vault identifiers only, without any of the
 * update flags.
 */
namespace Valvavan.SDK.Communication.HES.DTO
{
    public class HwVaultShortInfoFromHesDTO
    {
        public string OwnerName { get; set; }
        public string OwnerEmail { get; set; }
        public string VaultMac { get; set; }
        public string VaultSerialNo { get; set; }
        public string VaultRfid { get; set; }
    }
}
