/*
 * Byte table identifiers run from 0x21 to 0x2A, then WindowsApps sits at 0x32. The values 0x2B to
 * 0x31 are unnamed.
 */
namespace Valvavan.SDK.Communication
{
    public enum StorageTable : byte
    {
        Config              = 0x21,
        Passwords           = 0x22,
        Accounts            = 0x23,
        Logins              = 0x24,
        OtpSecrets          = 0x25,
        Id                  = 0x26,
        Urls                = 0x27,
        Flags               = 0x28,
        Timestamp           = 0x29,
        AllowedWorkstations = 0x2A,
        WindowsApps         = 0x32,
    }
}
