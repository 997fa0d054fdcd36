// Stand-in for the Plugin.BLE NuGet package (not served here): the plain value types of
// Plugin.BLE.Abstractions that the app and Valvavan.BLE.Mobile use (device state, advertisement
// records, connect parameters, scan filter, characteristic write type and properties).
namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited
    }

    /// <summary>Advertisement data types (AD types) the callers look for.</summary>
    public enum AdvertisementRecordType
    {
        UuidsComplete16Bit = 0x03,
        ServiceData = 0x16
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }

        public byte[] Data { get; }
    }

    public enum ConnectionParameterSet
    {
        None,
        Balanced,
        ThroughputOptimized,
        PowerOptimized
    }

    /// <summary>Platform connect options; the stand-in radio accepts and ignores them.</summary>
    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false,
            ConnectionParameterSet connectionParameterSet = ConnectionParameterSet.None, bool autoPair = false)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
            ConnectionParameterSet = connectionParameterSet;
            AutoPair = autoPair;
        }

        public bool AutoConnect { get; }

        public bool ForceBleTransport { get; }

        public ConnectionParameterSet ConnectionParameterSet { get; }

        public bool AutoPair { get; }
    }

    /// <summary>Native scan filter: only devices offering one of these services are reported.</summary>
    public class ScanFilterOptions
    {
        public Guid[] ServiceUuids { get; set; }
    }

    public enum CharacteristicWriteType
    {
        Default,
        WithResponse,
        WithoutResponse
    }

    [Flags]
    public enum CharacteristicPropertyType
    {
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16
    }
}
