using System;

namespace Valvavan.SDK.Communication
{
    [Flags]
    public enum FwBootCommand : byte
    {
        BOOT_CMD_VERSION =  0x00,
        BOOT_CMD_ERASE =    0x01,       // erase memory
        BOOT_CMD_INIT =     0x02,       // init flashing mode
        /// <summary>
        /// With len 16, the bytes after the command are 4 + 1 + 16 = 21. Because len is one byte,
        /// one transfer carries at most 255 data bytes.
        /// </summary>
        BOOT_CMD_XFER =     0x03,       // addr(4), len(1), data(len)
        BOOT_CMD_COMMIT =   0x04,       // write buffer to flash
        BOOT_CMD_APPLY =    0x05,       //  reset to the app
        BOOT_CMD_DISCONNECT = 0x08,     //  disconnect dongle, response = STATUS_OK
        BOOT_CMD_VERSION2 = 0x0A,       // get bootloader version, returns two bytes
    }
}
