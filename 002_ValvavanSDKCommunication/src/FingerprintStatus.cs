/*
 * The high nibble gives the phase: 0x9 is success, 0xA is running and 0xE is error. For add,
 * remove, search and cancel, the low nibble picks the operation, so Run_SEARCH 0xA3 completes as
 * Success_SEARCH 0x93. Idle is zero.
 */
namespace Valvavan.SDK.Communication
{
    public enum FingerprintStatus
    {
        Idle            = 0x00,

        Success_ADD     = 0x91,
        Success_REMOVE  = 0x92,
        Success_SEARCH  = 0x93,
        Success_CANCEL  = 0x94,
        Run_ADD         = 0xA1,
        Run_REMOVE      = 0xA2,
        Run_SEARCH      = 0xA3,
        Run_CANCEL      = 0xA4,
        Error0          = 0xE0,
        Error1          = 0xE1,
        Error2          = 0xE2,
        Error3          = 0xE3,
        Error4          = 0xE4,
        Error5          = 0xE5,
        Error6          = 0xE6,
        Error7          = 0xE7,
        Error8          = 0xE8,
        Error9          = 0xE9,
        ErrorA          = 0xEA,
        ErrorB          = 0xEB,
        ErrorC          = 0xEC,
        ErrorD          = 0xED,
        ErrorE          = 0xEE,
    }
}
