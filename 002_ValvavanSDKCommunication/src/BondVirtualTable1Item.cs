/*
 * A ushort enum whose only named value is 0x0001.
 */
namespace Valvavan.SDK.Communication
{
    public enum BondVirtualTable1Item : ushort
    {
        PcUnlockCredentials = 0x0001
    }
}
