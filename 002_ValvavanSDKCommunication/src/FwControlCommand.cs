namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// Out-of-band command for timeout control and progress indication.
    /// </summary>
    public enum FwControlCommand : byte
    {
        //  control commands
        UNDEFINED = 0xFF,

        //  request codes
        COMMIT      = 0x10,
        /// <summary>
        /// Request codes run without gaps from 0x10 to 0x1B, with DEBUG at 0x1F. UNDEFINED is 0xFF
        /// and no member is 0, so default(FwControlCommand) is not UNDEFINED.
        /// </summary>
        PROGRESS    = 0x11,
        CANCEL      = 0x12,
        RESET       = 0x13,
        SHUTDOWN    = 0x14,
        CONFIRM     = 0x15,
        STATUS      = 0x16,         //   is device busy or ready
        BUSY        = 0x17,         //   device reset, command timeout                
        WIPE        = 0x18,         //   wipe device, press CONFIRM (9)
        LOCK        = 0x19,         //   return BOOT_STATUS_ERASE_REQ
        NEEDBUTTON  = 0x1A,         //   return STATUS_OK if button press required
        FINGERPRINT = 0x1B, 
        DEBUG = 0x1f
    };

}
