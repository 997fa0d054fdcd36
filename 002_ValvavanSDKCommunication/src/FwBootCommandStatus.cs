/*
 * Bootloader result bytes. BOOT_STATUS_OK is 0xA5 and every error lies in 0xE1 to 0xEA, so a zero
 * byte matches no name.
 */
namespace Valvavan.SDK.Communication
{
    public enum FwBootCommandStatus : byte
    {
        BOOT_STATUS_OK              = 0xA5,
        BOOT_STATUS_LOW_BATTERY     = 0xE1,
        BOOT_STATUS_ERASE_REQ       = 0xE2,
        BOOT_STATUS_WRITE_ERROR     = 0xE3,
        BOOT_STATUS_PARTIAL         = 0xE4,
        BOOT_STATUS_BAD_SIGNATURE   = 0xE5,
        BOOT_STATUS_INVALID_ADDR    = 0xE6,
        BOOT_STATUS_CRC_ERROR       = 0xE7,
        BOOT_STATUS_ALREADY_SET     = 0xE8,
        BOOT_STATUS_HARDWARE        = 0xE9,
        BOOT_STATUS_WRONG_PARAMETER = 0xEA,
    };

}
