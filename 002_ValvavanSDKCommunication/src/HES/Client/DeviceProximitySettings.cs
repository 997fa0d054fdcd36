/*
 * Holds a vault's serial number and MAC for proximity use; ConvertFromDTO copies both fields from
 * the transfer object, and DefaultSettings returns a fresh instance with both left null.
 */
using Valvavan.SDK.Communication.HES.DTO;

namespace Valvavan.SDK.Communication.HES.Client
{
    public class DeviceProximitySettings
    {
        public string SerialNo { get; set; }
        public string Mac { get; set; }

        public static DeviceProximitySettings DefaultSettings => new DeviceProximitySettings();

        public static DeviceProximitySettings ConvertFromDTO(HwVaultProximitySettingsDTO dto)
        {
            return new DeviceProximitySettings
            {
                Mac = dto.Mac,
                SerialNo = dto.SerialNo,
            };
        }
    }
}
