/*
 * Being const, this string is copied into callers when they compile.
 */
namespace Valvavan.SDK.Communication.Device
{
    public static class CustomProperties
    {
        public const string HW_CONNECTION_STATE_PROP = "HDZ_HardwareVaultConnectionState";
    }
}
