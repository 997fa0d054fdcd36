namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// Timeouts of the SDK: milliseconds, except DeviceBusyTransmitTimeout in seconds.
    /// </summary>
    public static class SdkConfig
    {
        public static int ConnectDeviceTimeout { get; set; } = 30_000;
        public static int DefaultRemoteCommandTimeout { get; set; } = 30_000;
        public static int HesRequestTimeout { get; set; } = 30_000;
        public static int DeviceBusyTransmitTimeout { get; set; } = 30;
        public static int DeviceBusyTransmitInterval { get; set; } = 5_000;
    }
}
