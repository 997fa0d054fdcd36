/*
 * A ushort enum with one named item, UnlockAccountKey, equal to 1.
 */
namespace Valvavan.SDK.Communication
{
    public enum StorageConfigItem : ushort
    {
        UnlockAccountKey = 1,
    }
}
