/*
 * A byte enum in which WIPE_OK is zero, so a default value reads as success.
 */
namespace Valvavan.SDK.Communication
{
    public enum FwWipeStatus : byte
    {
        WIPE_OK = 0x00,
        WIPE_BUTTON_CANCEL = 0x01,
        WIPE_TIMEOUT = 0x02
    };

}
