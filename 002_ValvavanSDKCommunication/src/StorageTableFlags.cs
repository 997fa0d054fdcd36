/*
 * Each member is one bit of a ushort and all sixteen bits are named, so values combine with the |
 * operator. An enterprise account with OTP is 0x0004 | 0x0001 = 0x0005, tested with HasFlag or &.
 * No member is zero, so 0 prints as "0".
 */
using System;

namespace Valvavan.SDK.Communication
{
    [Flags]
    public enum StorageTableFlags : ushort
    {
        HAS_OTP =                   0x0001,
        IS_USER_ACCOUNT =           0x0002,
        IS_ENTERPRISE_ACCOUNT =     0x0004,
        IS_HIDDEN =                 0x0008,
        IS_UNLOCK_ACCOUNT =         0x0010,
        IS_DELETED =                0x0020,
        RESERVED6 =                 0x0040,
        RESERVED7 =                 0x0080,
        RESERVED10 =                0x0100,
        RESERVED11 =                0x0200,
        RESERVED12 =                0x0400,
        RESERVED13 =                0x0800,
        RESERVED14 =                0x1000,
        RESERVED15 =                0x2000,
        RESERVED16 =                0x4000,
        RESERVED17 =                0x8000
    }
}
