/*
 * Wire form of a vault's serial number and MAC, read by DeviceProximitySettings.ConvertFromDTO.
 */
namespace Valvavan.SDK.Communication.HES.DTO
{
    public class HwVaultProximitySettingsDTO
    {
        public string SerialNo { get; set; }
        public string Mac { get; set; }
    }
}
