/*
 * Presents one channel of a device connection as a device object. It mirrors the device's reported
 * state into properties that raise PropertyChanged and related events, forwards requests through a
 * CommandQueue, and re-raises connection and queue events as its own. Construct the object, then
 * call Initialize to attach the queue, set the channel and Id, and subscribe to events; only after
 * that do the send methods and the connection-backed properties work. Each incoming state packet
 * is parsed into one shared DeviceState object and then copied into the properties. Shutdown
 * detaches the event handlers again.
 */
using Valvavan.SDK.Communication.BLE;
using Valvavan.SDK.Communication.Command;
using Valvavan.SDK.Communication.Command.Fingerprint;
using Valvavan.SDK.Communication.Command.Ledger;
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Device.Exchange;
using Valvavan.SDK.Communication.HES.Client;
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Logging;
using Valvavan.SDK.Communication.LongOperations;
using Valvavan.SDK.Communication.Security;
using Valvavan.SDK.Communication.Utils;
using Valvavan.SDK.Communication.WCF;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Remote
{
    public class RemoteDeviceProxy : IRemoteDeviceProxy
    {
        readonly Logger _log;
        /// <summary>
        /// Null until Initialize assigns it, and never reassigned to null afterwards. Name,
        /// IsConnected, IsBoot, Mac and DeviceConnection all dereference it, so reading them before
        /// Initialize throws NullReferenceException.
        /// </summary>
        CommandQueue _commandQueue;        
        private double _proximity;
        private sbyte _battery;
        private bool _isErrorState;
        private string _errorMessage;
        private bool _isInitialized;
        private bool _isAuthorized;
        private uint _storageFreeSize;
        private uint _storageTotalSize;
        private uint _storageTimestamp;
        private byte _firmwareDeviceType;
        private Version _firmwareVersion;
        private Version _bootloaderVersion;
        private string _serialNo;
        private DateTime _deviceTime;
        private ushort _maxMessageSize;
        private byte _storageUpdateCounter;
        private AccessLevel _accessLevel;
        private sbyte _otherConnections;
        private bool _isLockedByCode;
        private bool _isLockedByPin;
        private bool _isCanUnlock;
        private byte _minPinLength;
        private byte _pinAttemptsRemain;
        private byte _unlockAttemptsRemain;
        /// <summary>
        /// A single instance that StateReply.GetDeviceState refills for every state packet. The
        /// same object is handed to each DeviceStateChanged event, so its contents reflect the
        /// latest packet at the time they are read.
        /// </summary>
        private readonly DeviceState _deviceState = new DeviceState();
        private ushort _licenseInfo;
        /// <summary>
        /// Holds values stored by SetUserProperty, keyed by name. A ConcurrentDictionary so that
        /// reads and writes from different threads do not corrupt it.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _userProperties = new ConcurrentDictionary<string, object>();

        #region IDevice

        /// <summary>
        /// Assigned once in Initialize from the connection id and the channel number; null before
        /// that.
        /// </summary>
        public string Id { get; private set; }

        public string Name => _commandQueue.DeviceConnection.Name;
        public bool IsConnected => _commandQueue.DeviceConnection.State == ConnectionState.Connected;
        public bool IsBoot => _commandQueue.DeviceConnection.IsBoot();       

        public event EventHandler<sbyte> RssiReceived;
        public event EventHandler<sbyte> BatteryChanged;
        public event EventHandler<double> ProximityChanged;
        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<EventArgs> Authorized;
        public event EventHandler<DeviceInstanceInvalidatedEventArgs> DeviceInstanceInvalidated;
        public event EventHandler<string> PropertyChanged;
        public event EventHandler<AccessLevel> AccessLevelChanged;
        public event EventHandler<EventArgs> Locked;
        public event EventHandler<EventArgs> Connected;
        public event EventHandler<EventArgs> ConnectionStateChanged;
        public event EventHandler<DeviceStateEventArgs> DeviceStateChanged;
        public event EventHandler<EventArgs> Disconnected;
        public event EventHandler<ButtonPressCode> ButtonPressed;
        public event EventHandler<EventArgs> StorageModified;
        public event EventHandler<EventArgs> OperationCancelled;
        public event EventHandler<WipeFinishedEventtArgs> WipeFinished;
        public event EventHandler<FingerprintStateEventArgs> FingerprintStateChanged;

        public string Mac => _commandQueue.DeviceConnection.Mac;
        public byte ChannelNo { get; private set; }
        /// <summary>
        /// Read from the wrapped Device rather than from a field of this class.
        /// </summary>
        public string SerialNo => Device.SerialNo;

        /// <summary>
        /// Unlike most properties here the setter is public. Like every setter below, it compares
        /// before assigning, so writing the current value raises no event.
        /// </summary>
        public byte FirmwareDeviceType 
        { 
            get => _firmwareDeviceType; 
            set
            {
                if(_firmwareDeviceType != value)
                {
                    _firmwareDeviceType = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(FirmwareDeviceType), _log);
                }

            }
        }

        /// <summary>
        /// Version overloads != as a value comparison, so assigning a new Version object with the
        /// same numbers raises no PropertyChanged.
        /// </summary>
        public Version FirmwareVersion 
        { 
            get => _firmwareVersion;
            protected set
            {
                if(_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(FirmwareVersion), _log);
                }
            }
        }
        public Version BootloaderVersion 
        { 
            get => _bootloaderVersion;
            protected set
            {
                if(_bootloaderVersion != value)
                {
                    _bootloaderVersion = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(BootloaderVersion), _log);
                }
            }
        }

        public uint StorageTotalSize 
        { 
            get => _storageTotalSize;
            protected set
            {
                if(_storageTotalSize != value)
                {
                    _storageTotalSize = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(StorageTotalSize), _log);
                }
            }
        }
        public uint StorageFreeSize 
        { 
            get => _storageFreeSize;
            protected set
            {
                if(_storageFreeSize != value)
                {
                    _storageFreeSize = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(StorageFreeSize), _log);
                }
            }
        }
        
        public uint StorageTimestamp 
        { 
            get => _storageTimestamp;
            protected set
            {
                if(_storageTimestamp != value)
                {
                    _storageTimestamp = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(StorageTimestamp), _log);
                }
            }
        }

        /// <summary>
        /// Initialized fires only on a false-to-true change and before PropertyChanged. Going back
        /// to false raises PropertyChanged alone.
        /// </summary>
        public bool IsInitialized 
        { 
            get => _isInitialized;
            protected set
            {
                if(_isInitialized != value)
                {
                    _isInitialized = value;

                    if (_isInitialized)
                    {
                        InvokeUtils.SafeInvoke(Initialized, this, EventArgs.Empty, _log);
                    }

                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsInitialized), _log);
                }
            }
        }

        /// <summary>
        /// Same pattern as IsInitialized: Authorized fires only when the value becomes true.
        /// AccessLevel and the disconnect handler both drive this value.
        /// </summary>
        public bool IsAuthorized 
        {
            get => _isAuthorized;
            protected set
            {
                if(_isAuthorized != value)
                {
                    _isAuthorized = value;

                    if (_isAuthorized)
                    {
                        InvokeUtils.SafeInvoke(Authorized, this, EventArgs.Empty, _log);
                    }

                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsAuthorized), _log);
                }
            }
        }
        /// <summary>
        /// Clearing the error state also sets ErrorMessage to null. That raises PropertyChanged for
        /// ErrorMessage before the one for IsErrorState.
        /// </summary>
        public bool IsErrorState 
        { 
            get => _isErrorState; 
            protected set
            {
                if(_isErrorState != value)
                {
                    _isErrorState = value;

                    if (!_isErrorState)
                    {
                        ErrorMessage = null;
                    }

                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsErrorState), _log);
                }
            }
        }
        public string ErrorMessage 
        { 
            get => _errorMessage;
            protected set
            {
                if(_errorMessage != value)
                {
                    _errorMessage = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(ErrorMessage), _log);
                }
            }
        }

        /// <summary>
        /// Uses exact double comparison, so any change in the converted RSSI fires ProximityChanged
        /// first and then PropertyChanged.
        /// </summary>
        public double Proximity 
        {
            get => _proximity;
            protected set
            {
                if (_proximity != value)
                {
                    _proximity = value;

                    InvokeUtils.SafeInvoke(ProximityChanged, this, _proximity, _log);
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(Proximity), _log);
                }
            }
        }
        public sbyte Battery 
        {
            get => _battery;
            protected set
            {
                if(_battery != value)
                {
                    _battery = value;

                    InvokeUtils.SafeInvoke(BatteryChanged, this, _battery, _log);
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(Battery), _log);
                }
            }
        }
        /// <summary>
        /// The body also runs whenever the current value is null, so assigning null while the field
        /// is null raises AccessLevelChanged and PropertyChanged again. Afterwards IsAuthorized
        /// follows IsAllOk, or becomes false for a null level.
        /// </summary>
        public AccessLevel AccessLevel 
        { 
            get => _accessLevel;
            protected set
            {
                if (_accessLevel == null || !_accessLevel.Equals(value))
                {
                    // The previous lock state must be captured before the field is overwritten,
                    // because the Locked check below compares old against new.
                    var oldAccessLevel = _accessLevel;
                    var isLocked = oldAccessLevel?.IsLocked == true;

                    _accessLevel = value;
                    InvokeUtils.SafeInvoke(AccessLevelChanged, this, _accessLevel, _log);
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(AccessLevel), _log);

                    if (_accessLevel != null)
                    {
                        IsAuthorized = _accessLevel.IsAllOk;
                    }
                    else
                    {
                        IsAuthorized = false;
                    }

                    // Locked fires only on a transition into locked. For example, an old level
                    // that is null or unlocked followed by a locked new level raises it. An old
                    // level that was already locked followed by a different locked level does not.
                    if (!isLocked && _accessLevel?.IsLocked == true)
                    {
                        InvokeUtils.SafeInvoke(Locked, this, EventArgs.Empty, _log);
                    }                 
                }
            }
        }
        /// <summary>
        /// Any change fires StorageModified after PropertyChanged. Because the value is a byte, a
        /// wrap from 255 to 0 still counts as a change.
        /// </summary>
        public byte StorageUpdateCounter 
        {
            get => _storageUpdateCounter;
            protected set
            {
                if(_storageUpdateCounter != value)
                {
                    _storageUpdateCounter = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(StorageUpdateCounter), _log);
                    InvokeUtils.SafeInvoke(StorageModified, this, EventArgs.Empty, _log);
                }
            }
        }
        public DateTime DeviceTime 
        {
            get => _deviceTime;
            protected set
            {
                if(_deviceTime != value)
                {
                    _deviceTime = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(DeviceTime), _log); 
                }
            }
        }

        public ushort MaxMessageSize 
        { 
            get => _maxMessageSize;
            protected set
            {
                if (_maxMessageSize != value)
                {
                    _maxMessageSize = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(MaxMessageSize), _log);
                }
            }
        }

        public sbyte OtherConnections 
        { 
            get => _otherConnections;
            set
            {
                if (_otherConnections != value)
                {
                    _otherConnections = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(OtherConnections), _log);
                }
            }
        }

        /// <summary>
        /// Computed on every read and has no setter. The two setters below announce IsLocked
        /// whenever either flag changes, even if the OR result stays the same.
        /// </summary>
        public bool IsLocked => IsLockedByCode || IsLockedByPin;

        public bool IsLockedByCode
        {
            get => _isLockedByCode;
            set
            {
                if (_isLockedByCode != value)
                {
                    _isLockedByCode = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsLocked), _log);
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsLockedByCode), _log);
                }
            }
        }
        public bool IsLockedByPin
        {
            get => _isLockedByPin;
            set
            {
                if (_isLockedByPin != value)
                {
                    _isLockedByPin = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsLocked), _log);
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsLockedByPin), _log);
                }
            }
        }
        public bool IsCanUnlock
        {
            get => _isCanUnlock;
            set
            {
                if (_isCanUnlock != value)
                {
                    _isCanUnlock = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsCanUnlock), _log);
                }
            }
        }

        public byte UnlockAttemptsRemain 
        { 
            get => _unlockAttemptsRemain;
            set
            {
                if (_unlockAttemptsRemain != value)
                {
                    _unlockAttemptsRemain = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(UnlockAttemptsRemain), _log);
                }
            }
        }

        public byte MinPinLength 
        {
            get => _minPinLength;
            set
            {
                if (_minPinLength != value)
                {
                    _minPinLength = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(MinPinLength), _log);
                }
            }
        }

        public byte PinAttemptsRemain 
        { 
            get => _pinAttemptsRemain;
            protected set
            {
                if (_pinAttemptsRemain != value)
                {
                    _pinAttemptsRemain = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(PinAttemptsRemain), _log);
                }
            }
        }

        public ushort LicenseInfo 
        { 
            get => _licenseInfo;
            protected set
            {
                if (_licenseInfo != value)
                {
                    _licenseInfo = value;
                    InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(LicenseInfo), _log);
                }
            }
        }

        public IConnectionController DeviceConnection => _commandQueue.DeviceConnection;
        public Device.Device Device { get; }

        #endregion

        /// <summary>
        /// Only stores the device and logger; no queue is attached yet, so Initialize must follow
        /// before any connection-backed member is used.
        /// </summary>
        public RemoteDeviceProxy(Device.Device device, ILog log)
        {
            _log = new Logger("RemoteDeviceProxy", log);
            Device = device;
        }

        /// <summary>
        /// Uses the same handler methods that UnsubscribeFromQueueAndConnectionEvents removes, so
        /// the two stay symmetric. Any handler added here must be removed there as well.
        /// </summary>
        void SubscribeToQueueAndConnectionEvents()
        {
            _commandQueue.DeviceConnection.ConnectionStateChanged += Connection_ConnectionStateChanged;
            _commandQueue.DeviceConnection.DeviceStateChanged += Connection_DeviceStateChanged;
            _commandQueue.DeviceConnection.OperationCancelled += Connection_OperationCancelled;
            _commandQueue.DeviceConnection.WipeFinished += Connection_DeviceWipeFinished;
            _commandQueue.DeviceConnection.FingerprintStateChanged += Connection_FingerprintStateChanged;
            _commandQueue.TransmitErrorOccured += CommandQueue_TransmitErrorOccured;
        }

        void UnsubscribeFromQueueAndConnectionEvents()
        {
            _commandQueue.DeviceConnection.ConnectionStateChanged -= Connection_ConnectionStateChanged;
            _commandQueue.DeviceConnection.DeviceStateChanged -= Connection_DeviceStateChanged;
            _commandQueue.DeviceConnection.OperationCancelled -= Connection_OperationCancelled;
            _commandQueue.DeviceConnection.WipeFinished -= Connection_DeviceWipeFinished;
            _commandQueue.DeviceConnection.FingerprintStateChanged -= Connection_FingerprintStateChanged;
            _commandQueue.TransmitErrorOccured -= CommandQueue_TransmitErrorOccured;
        }

        #region Public Methods

        /// <summary>
        /// Throws ArgumentNullException for a null queue before any state changes. The Id comes
        /// from BleUtils.ConnectionIdToChannelId applied to the connection id and the given
        /// channel. Subscription happens last, after ChannelNo is set, because
        /// Connection_DeviceStateChanged uses ChannelNo to parse packets.
        /// </summary>
        public void Initialize(CommandQueue commandQueue, byte channel)
        {
            _commandQueue = commandQueue ?? throw new ArgumentNullException(nameof(commandQueue));
            ChannelNo = channel;
            Id = BleUtils.ConnectionIdToChannelId(_commandQueue.DeviceConnection.Id, channel);
            
            SubscribeToQueueAndConnectionEvents();
        }              

        /// <summary>
        /// Fails fast with BleConnectionNotConnected when disconnected instead of queueing. A null
        /// timeout falls back to SdkConfig.DefaultRemoteCommandTimeout. Only the reply's Data bytes
        /// are returned to the caller.
        /// </summary>
        public async Task<byte[]> SendRequestAndWaitResponseAsync(EncryptedRequest request, int? timeout = null)
        {
            if (!IsConnected)
            {
                throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);
            }

            var reply = await _commandQueue
                .SendRequestAndWaitResponseAsync(request, timeout ?? SdkConfig.DefaultRemoteCommandTimeout);

            return reply.Data;
        }

        /// <summary>
        /// Bypasses the command queue and sends straight on the connection. It waits only for the
        /// send to complete, not for any reply, and uses the same connected check as
        /// SendRequestAndWaitResponseAsync.
        /// </summary>
        public async Task SendControlRequest(ControlRequest request)
        {
            if (!IsConnected)
            {
                throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);
            }

            await _commandQueue.DeviceConnection.SendRequestAsync(request);
        }

        /// <summary>
        /// Does nothing when Initialize was never called. It runs synchronously and returns an
        /// already completed task, and it leaves the queue and connection themselves open.
        /// </summary>
        public Task Shutdown()
        {
            if (_commandQueue != null)
            {
                UnsubscribeFromQueueAndConnectionEvents();
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// Order matters to listeners: by the time DeviceInstanceInvalidated fires, both
        /// IsErrorState and ErrorMessage already hold the new values.
        /// </summary>
        private void SetErrorState(string errorMessage)
        {
            IsErrorState = true;
            ErrorMessage = errorMessage;
            InvokeUtils.SafeInvoke(DeviceInstanceInvalidated, this, new DeviceInstanceInvalidatedEventArgs(), _log);
        }

        /// <summary>
        /// ConnectionStateChanged always fires first, then exactly one of Connected or
        /// Disconnected, chosen by IsConnected at the time of the call, and finally PropertyChanged
        /// for IsConnected.
        /// </summary>
        void Connection_ConnectionStateChanged(object sender, EventArgs e)
        {
            InvokeUtils.SafeInvoke(ConnectionStateChanged, this, EventArgs.Empty, _log);

            if (IsConnected)
            {
                InvokeUtils.SafeInvoke(Connected, this, EventArgs.Empty, _log);
            }
            else
            {
                InvokeUtils.SafeInvoke(Disconnected, this, EventArgs.Empty, _log);
                // On disconnect, proximity and battery drop to 0 and the initialized and
                // authorized flags are cleared. Each of these raises its own events through its
                // setter.
                Proximity = 0;
                Battery = 0;

                IsInitialized = false;
                IsAuthorized = false;
            }

            InvokeUtils.SafeInvoke(PropertyChanged, this, nameof(IsConnected), _log);
        }

        /// <summary>
        /// The packet is decoded for this proxy's channel into the shared _deviceState. A button
        /// press is reported before any property is updated, and DeviceStateChanged is raised last,
        /// after all property events.
        /// </summary>
        void Connection_DeviceStateChanged(object sender, byte[] data)
        {
            StateReply.GetDeviceState(_deviceState, data, ChannelNo);

            if (_deviceState.Button != ButtonPressCode.None)
            {
                InvokeUtils.SafeInvoke(ButtonPressed, this, _deviceState.Button, _log);
            }

            // The raw RSSI is converted by BleUtils.RssiToProximity. Because Proximity compares
            // exactly, any change in the converted value raises its events.
            Proximity = BleUtils.RssiToProximity(_deviceState.Rssi);
            Battery = _deviceState.Battery;
            // Assigning AccessLevel can in turn update IsAuthorized and raise Locked, all before
            // the remaining properties are copied.
            AccessLevel = _deviceState.AccessLevel;
            PinAttemptsRemain = _deviceState.PinAttemptsRemain;
            StorageUpdateCounter = _deviceState.StorageUpdateCounter;
            OtherConnections = _deviceState.OtherConnections;
            
            InvokeUtils.SafeInvoke(DeviceStateChanged, this, new DeviceStateEventArgs(_deviceState), _log);
        }

        void Connection_OperationCancelled(object sender, EventArgs e)
        {
            InvokeUtils.SafeInvoke(OperationCancelled, this, EventArgs.Empty, _log);
        }

        void Connection_DeviceWipeFinished(object sender, FwWipeStatus status)
        {
            InvokeUtils.SafeInvoke(WipeFinished, this, new WipeFinishedEventtArgs(status), _log);
        }

        /// <summary>
        /// The raw bytes are parsed by FinterprintStateReply and copied field by field into a new
        /// FingerprintState, so each event gets its own state object.
        /// </summary>
        private void Connection_FingerprintStateChanged(object sender, byte[] data)
        {
            var reply = new FinterprintStateReply(data);

            var state = new FingerprintState
            {
                Status = reply.Status,
                Id = reply.Id,
                MatchScore = reply.MatchScore,
                Data = reply.Data,
            };

            InvokeUtils.SafeInvoke(FingerprintStateChanged, this, new FingerprintStateEventArgs(state), _log);
        }

        /// <summary>
        /// The error code's enum name becomes ErrorMessage, and the proxy is marked invalidated
        /// through SetErrorState.
        /// </summary>
        private void CommandQueue_TransmitErrorOccured(object sender, ValvavanErrorCode e)
        {
            SetErrorState(e.ToString());
        }

        #endregion

        #region Obsolete      

        /// <summary>
        /// Returns default(T) when the name was never set. A stored value of another type makes the
        /// cast throw; for example, a boxed int read back as long throws InvalidCastException.
        /// </summary>
        public T GetUserProperty<T>(string property)
        {
            if (_userProperties.TryGetValue(property, out object value))
                return (T)value;

            return default;
        }

        /// <summary>
        /// Overwrites any existing value for the name. PropertyChanged is raised with the given
        /// name on every call, even when the value is unchanged.
        /// </summary>
        public void SetUserProperty<T>(string property, T value)
        {
            _userProperties.AddOrUpdate(property, value, (k, v) => value);
            InvokeUtils.SafeInvoke(PropertyChanged, this, property, _log);
        }
        #endregion
    }
}
