// Stand-in for the Plugin.BLE NuGet package (not served here): the Plugin.BLE.Abstractions.Contracts
// interfaces (radio, adapter, device, service, characteristic) with the members the app and
// Valvavan.BLE.Mobile call. The implementation behind them is the in-memory radio in StandInRadio.cs.
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        bool IsAvailable { get; }

        bool IsOn { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>Raised after an intended disconnect (DisconnectDeviceAsync).</summary>
        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        /// <summary>Raised when the peer or the radio drops the link.</summary>
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        event EventHandler ScanTimeoutElapsed;

        /// <summary>Completes when the scan ends: timeout, StopScanningForDevicesAsync or cancellation.</summary>
        Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }

        string Name { get; }

        int Rssi { get; }

        /// <summary>The platform peripheral object; the stand-in radio has none.</summary>
        object NativeDevice { get; }

        DeviceState State { get; }

        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);

        Task<bool> UpdateRssiAsync();
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        /// <summary>Raised for each notification once StartUpdatesAsync was called; Value holds the data.</summary>
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        Guid Id { get; }

        byte[] Value { get; }

        CharacteristicPropertyType Properties { get; }

        CharacteristicWriteType WriteType { get; set; }

        Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default);

        /// <summary>Result code 0 means written.</summary>
        Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

        Task StartUpdatesAsync(CancellationToken cancellationToken = default);

        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
