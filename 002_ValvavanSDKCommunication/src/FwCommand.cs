/*
 * Ushort message codes, mostly in the 0xA0xx range. Where a reply is listed, it is the request
 * plus one: GETINFO 0xA004 gets INFO 0xA005, and PING 0xA01E gets PINGREPLY 0xA01F. Members are
 * not in numeric order, so check that a value is unused before adding one.
 */
namespace Valvavan.SDK.Communication
{
    public enum FwCommand : ushort
    {
        /// <summary>
        /// Zero, so a default FwCommand reads as UNDEFINED.
        /// </summary>
        UNDEFINED = 0x0000,
        VERIFY = 0xA000,
        VERIFYREPLY = 0xA001,
        SUCCESS = 0xA002,
        CLOSECHANNEL = 0xA003,
        GETINFO = 0xA004,
        INFO = 0xA005,
        CHECKPASSPHRASE = 0xA007,
        LINK = 0xA008,
        ACCESS = 0xA009,
        GETACCESS = 0xA018,
        GETACCESSREPLY = 0xA019,
        SETPIN = 0xA00A,
        CHANGEPIN = 0xA023, //Deprecated
        ENTERPIN = 0xA00B,
        UNLOCK = 0xA00E,
        WIPE = 0xA00F,
        GETROOTKEY = 0xA012,
        ROOTKEY = 0xA013,
        GETOTP = 0xA014,
        OTP = 0xA015,
        CHANGEPASS = 0xA016, //Do not use. No feature requires this implementation.
        BOOT = 0xA0FE,
        LOADLICENSE = 0xA01A,
        QUERYLICENSE = 0xA01B,
        QUERYLICENSEREPLY = 0xA01C,
        LOCKDEVICECODE = 0xA021,
        UNLOCKDEVICECODE = 0xA022,
        SQUEEZE = 0xA024,
        SETDATETIME = 0xA025,
        LOGOUT = 0xA026,
        FP_GETINFO = 0xA030,
        FP_INFO = 0xA031,
        FP_ADD = 0xA032,
        FP_ADDREPLY = 0xA033,
        FP_REMOVE = 0xA034,
        FP_REMOTEREPLY = 0xA035,
        FP_SEARCH = 0xA036,
        FP_SEARCHREPLY = 0xA037,
        FP_CANCEL = 0xA038,
        FP_CANCELREPLY = 0xA039,
        FP_EMPTY = 0xA03A,
        FP_EMPTYREPLY = 0xA03B,
        PING = 0xA01E,
        PINGREPLY = 0xA01F,
        BOOST = 0xA020,         // Not implemented. The side effects of the implementation are questionable. No feature requires this implementation.
        CONFIRM = 0xA00C,       // This is used by device to request button confirmation.
        FETCHLOG = 0xA0FB,
        CLEARLOG = 0xA0FC,
        GETRANDOMDATA = 0xA03E,
        RANDOMDATA = 0xA03F,
        /// <summary>
        /// DS_ codes are small values from 0xA4 to 0xAF, outside the 0xA0xx range, so each fits in
        /// one byte. DS_KEYLIST 0xAE is listed after DS_REPLY 0xAF.
        /// </summary>
        DS_READ         = 0xA4,
        DS_WRITE        = 0xA5,
        DS_DELETE       = 0xA6,
        DS_ENUM         = 0xA7,
        DS_LOOKUP       = 0xA8,
        DS_SUBSTR       = 0xA9,
        DS_REPLY        = 0xAF,
        DS_KEYLIST      = 0xAE
    }
}
