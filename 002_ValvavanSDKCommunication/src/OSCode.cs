/*
 * None is 0, so an unset OSCode names no operating system.
 */
namespace Valvavan.SDK.Communication
{
    public enum OSCode
    {
        None = 0,
        Windows = 1,
        MacOS = 2,
        Android = 3,
        iOS = 4,
        Linux = 5
    }
}
