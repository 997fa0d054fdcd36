// Stand-in for the Plugin.BLE NuGet package (not served here): the in-memory BLE radio behind
// CrossBluetoothLE.Current. BleStandIn is the public registry of peripherals "in range": a stand-in
// peer (e.g. a workstation) adds a device with its advertisement records, gives it GATT services and
// characteristics (e.g. the UUIDs from Valvavan.BLE.Common.BleDefines), receives the bytes the phone
// writes (StandInCharacteristic.Written), answers reads (ReadValue), pushes notifications (Notify)
// and can drop the link (StandInDevice.DropLink) or leave range (BleStandIn.RemoveDevice).
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class BleStandIn
    {
        private static readonly object Sync = new object();
        private static readonly List<StandInDevice> Devices = new List<StandInDevice>();

        /// <summary>Whether the phone's Bluetooth radio is switched on.</summary>
        public static bool IsOn { get; set; } = true;

        internal static event Action<StandInDevice> DeviceAdded;

        internal static event Action<StandInDevice, string> LinkLost;

        /// <summary>Puts a peripheral in range; a running scan reports it at once.</summary>
        public static StandInDevice AddDevice(Guid id, string name, IEnumerable<AdvertisementRecord> advertisementRecords, int rssi = -60)
        {
            var device = new StandInDevice(id, name, advertisementRecords.ToList(), rssi);
            lock (Sync)
                Devices.Add(device);
            DeviceAdded?.Invoke(device);
            return device;
        }

        /// <summary>Takes a peripheral out of range; a link to it is lost.</summary>
        public static void RemoveDevice(StandInDevice device)
        {
            lock (Sync)
                Devices.Remove(device);
            device.DropLink("Device went out of range");
        }

        internal static IReadOnlyList<StandInDevice> DevicesInRange()
        {
            lock (Sync)
                return Devices.ToList();
        }

        internal static bool IsInRange(StandInDevice device)
        {
            lock (Sync)
                return Devices.Contains(device);
        }

        internal static void OnLinkLost(StandInDevice device, string reason) => LinkLost?.Invoke(device, reason);
    }

    internal sealed class StandInAdapter : IAdapter
    {
        /// <summary>Plugin.BLE's default scan timeout.</summary>
        private const int ScanTimeoutMs = 10000;

        private readonly object _sync = new object();
        private CancellationTokenSource _scanCts;

        public StandInAdapter()
        {
            BleStandIn.LinkLost += (device, reason) =>
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = reason });
        }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (!BleStandIn.IsOn)
                return;

            var scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            lock (_sync)
            {
                _scanCts?.Cancel();
                _scanCts = scanCts;
            }

            // Each device is reported once per scan, like the real DeviceDiscovered.
            var reported = new HashSet<StandInDevice>();
            void Report(StandInDevice device)
            {
                if (scanCts.IsCancellationRequested || !Matches(device, scanFilterOptions, deviceFilter))
                    return;
                lock (reported)
                {
                    if (!reported.Add(device))
                        return;
                }
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }

            BleStandIn.DeviceAdded += Report;
            try
            {
                // The call returns its task before the first report, as a radio scan would.
                await Task.Yield();
                foreach (var device in BleStandIn.DevicesInRange())
                    Report(device);

                await Task.Delay(ScanTimeoutMs, scanCts.Token);
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                // Stopped or cancelled: the scan just ends.
            }
            finally
            {
                BleStandIn.DeviceAdded -= Report;
                lock (_sync)
                {
                    if (_scanCts == scanCts)
                        _scanCts = null;
                }
                scanCts.Dispose();
            }
        }

        private static bool Matches(StandInDevice device, ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter)
        {
            if (scanFilterOptions?.ServiceUuids is { Length: > 0 } uuids && !uuids.Any(device.HasService))
                return false;
            return deviceFilter == null || deviceFilter(device);
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (_sync)
                _scanCts?.Cancel();
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            cancellationToken.ThrowIfCancellationRequested();

            if (device is not StandInDevice standIn || !BleStandIn.IsOn || !BleStandIn.IsInRange(standIn))
                throw new DeviceConnectionException(device.Id, device.Name, $"Could not connect to device '{device.Id}': not in range");

            standIn.State = DeviceState.Connected;
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is StandInDevice standIn && standIn.State != DeviceState.Disconnected)
            {
                standIn.CloseLink();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>A peripheral of the stand-in radio.</summary>
    public sealed class StandInDevice : IDevice
    {
        private readonly List<StandInService> _services = new List<StandInService>();

        internal StandInDevice(Guid id, string name, IReadOnlyList<AdvertisementRecord> advertisementRecords, int rssi)
        {
            Id = id;
            Name = name;
            AdvertisementRecords = advertisementRecords;
            Rssi = rssi;
        }

        public Guid Id { get; }

        public string Name { get; }

        /// <summary>Signal strength the phone measures; the peer may change it to move closer or away.</summary>
        public int Rssi { get; set; }

        public object NativeDevice => null;

        public DeviceState State { get; internal set; } = DeviceState.Disconnected;

        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

        public StandInService AddService(Guid id)
        {
            var service = new StandInService(this, id);
            lock (_services)
                _services.Add(service);
            return service;
        }

        internal bool HasService(Guid id)
        {
            lock (_services)
                return _services.Any(s => s.Id == id);
        }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            if (State != DeviceState.Connected)
                throw new InvalidOperationException($"Device '{Id}' is not connected");
            lock (_services)
                return Task.FromResult<IService>(_services.FirstOrDefault(s => s.Id == id));
        }

        public Task<bool> UpdateRssiAsync() => Task.FromResult(State == DeviceState.Connected);

        /// <summary>The peer ends the link; the phone sees the connection lost.</summary>
        public void DropLink(string reason)
        {
            if (State == DeviceState.Disconnected)
                return;
            CloseLink();
            BleStandIn.OnLinkLost(this, reason);
        }

        /// <summary>Peer side: the link ended, by either side.</summary>
        public event Action LinkClosed;

        internal void CloseLink()
        {
            State = DeviceState.Disconnected;
            LinkClosed?.Invoke();
            lock (_services)
            {
                foreach (var service in _services)
                    service.EndSubscriptions();
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class StandInService : IService
    {
        private readonly List<StandInCharacteristic> _characteristics = new List<StandInCharacteristic>();

        internal StandInService(StandInDevice device, Guid id)
        {
            Device = device;
            Id = id;
        }

        public StandInDevice Device { get; }

        public Guid Id { get; }

        public StandInCharacteristic AddCharacteristic(Guid id, CharacteristicPropertyType properties)
        {
            var characteristic = new StandInCharacteristic(Device, id, properties);
            lock (_characteristics)
                _characteristics.Add(characteristic);
            return characteristic;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            lock (_characteristics)
                return Task.FromResult<ICharacteristic>(_characteristics.FirstOrDefault(c => c.Id == id));
        }

        internal void EndSubscriptions()
        {
            lock (_characteristics)
            {
                foreach (var characteristic in _characteristics)
                    characteristic.IsSubscribed = false;
            }
        }
    }

    public sealed class StandInCharacteristic : ICharacteristic
    {
        private readonly StandInDevice _device;
        private readonly object _sync = new object();
        private Task _delivery = Task.CompletedTask;

        internal StandInCharacteristic(StandInDevice device, Guid id, CharacteristicPropertyType properties)
        {
            _device = device;
            Id = id;
            Properties = properties;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>Peer side: each value the phone writes.</summary>
        public event Action<byte[]> Written;

        /// <summary>Peer side: the phone has started listening for notifications.</summary>
        public event Action Subscribed;

        public Guid Id { get; }

        public byte[] Value { get; private set; } = Array.Empty<byte>();

        public CharacteristicPropertyType Properties { get; }

        public CharacteristicWriteType WriteType { get; set; } = CharacteristicWriteType.Default;

        /// <summary>Peer side: what a read by the phone returns.</summary>
        public byte[] ReadValue { get; set; } = Array.Empty<byte>();

        public bool IsSubscribed { get; internal set; }

        public Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected();
            cancellationToken.ThrowIfCancellationRequested();
            Value = ReadValue ?? Array.Empty<byte>();
            return Task.FromResult((Value, 0));
        }

        public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            EnsureConnected();
            cancellationToken.ThrowIfCancellationRequested();
            Written?.Invoke((byte[])data.Clone());
            return Task.FromResult(0);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected();
            IsSubscribed = true;
            Subscribed?.Invoke();
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            IsSubscribed = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Peer side: sends a notification. It reaches the phone only while connected and subscribed,
        /// and notifications arrive in order on a radio thread, not on the caller's.
        /// </summary>
        public void Notify(byte[] data)
        {
            var copy = (byte[])data.Clone();
            lock (_sync)
            {
                _delivery = _delivery.ContinueWith(_ =>
                {
                    if (!IsSubscribed || _device.State != DeviceState.Connected)
                        return;
                    Value = copy;
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                }, TaskScheduler.Default);
            }
        }

        private void EnsureConnected()
        {
            if (_device.State != DeviceState.Connected)
                throw new InvalidOperationException($"Device '{_device.Id}' is not connected");
        }
    }
}
