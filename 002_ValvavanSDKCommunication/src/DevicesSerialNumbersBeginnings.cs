/*
 * Each ST name maps to one value; unlisted values have no name.
 */
namespace Valvavan.SDK.Communication
{
    public enum DevicesSerialNumbersBeginnings
    {
        ST102 = 0x14,
        ST103 = 0x1E,
        ST104 = 0x29,
        ST105 = 0x32,
    }
}
