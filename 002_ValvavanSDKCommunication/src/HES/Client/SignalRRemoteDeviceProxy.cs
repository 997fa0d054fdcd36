/*
 * Stands in for a device on one channel of a local connection and relays work between that device
 * and a remote HES hub over SignalR. The constructor copies a snapshot of a Device into
 * change-notifying properties and registers hub-invoked handlers, and Initialize later binds a
 * CommandQueue and channel number. After that, connection and queue events are re-raised as this
 * object's events and property updates. Start and Shutdown attach and detach the hub Closed
 * handler and the queue subscriptions around starting and stopping the hub. Each hub request runs
 * a device or queue operation and answers by invoking a response hub method with either a result
 * or an error message.
 */
using Valvavan.SDK.Communication.BLE;
using Valvavan.SDK.Communication.Command;
using Valvavan.SDK.Communication.Command.Fingerprint;
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Device.Exchange;
using Valvavan.SDK.Communication.HES.Client.Authentication;
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Logging;
using Valvavan.SDK.Communication.Utils;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.HES.Client
{
    /// <summary>
    /// Presents one device channel to consumers through IDevice while serving hub requests through
    /// IRemoteDeviceProxy; property values come first from the Device snapshot and are later
    /// refreshed by device-state notifications from the connection.
    /// </summary>
    public class SignalRRemoteDeviceProxy : IRemoteDeviceProxy, IDevice, IDeviceStorage
    {
        #region Properties & Fields

        /// <summary>
        /// Logger tagged "SignalRRemoteDeviceProxy"; it is passed to each SafeInvoke call and
        /// receives the messages of every caught exception in the hub handlers.
        /// </summary>
        readonly Logging.Logger _log;
        /// <summary>
        /// Set to 10000 by the constructor and used by SendRequestAndWaitResponseAsync whenever no
        /// timeout is passed, which is every call made from the hub handler.
        /// </summary>
        readonly int _defaultTimeout;
        /// <summary>
        /// Built once in the constructor; Start and Shutdown reuse this same instance rather than
        /// rebuilding it.
        /// </summary>
        readonly HubConnection _hubConnection;
        /// <summary>
        /// Target of the verify, reset-channel, root-key and curve-format hub requests; encrypted
        /// and control requests go through _commandQueue instead.
        /// </summary>
        readonly Device.Device _device;

        /// <summary>
        /// A single instance that Connection_DeviceStateChanged refills in place on each
        /// notification before copying its values into the properties.
        /// </summary>
        readonly DeviceState _deviceState = new DeviceState();
        /// <summary>
        /// Null until Initialize runs; Name, IsConnected, IsBoot, Mac and DeviceConnection all
        /// dereference it, so they need Initialize to have run first.
        /// </summary>
        CommandQueue _commandQueue;
        /// <summary>
        /// Holds values set through SetUserProperty; the default string comparer makes keys ordinal
        /// and case-sensitive.
        /// </summary>
        readonly ConcurrentDictionary<string, object> _userProperties = new ConcurrentDictionary<string, object>();

        double _proximity;
        sbyte _battery;
        bool _isErrorState;
        string _errorMessage;
        bool _isInitialized;
        bool _isAuthorized;
        uint _storageFreeSize;
        uint _storageTotalSize;
        uint _storageTimestamp;
        byte _firmwareDeviceType;
        Version _firmwareVersion;
        Version _bootloaderVersion;
        string _serialNo;
        DateTime _deviceTime;
        ushort _maxMessageSize;
        byte _storageUpdateCounter;
        AccessLevel _accessLevel;
        sbyte _otherConnections;
        bool _isLockedByCode;
        bool _isLockedByPin;
        bool _isCanUnlock;
        byte _minPinLength;
        byte _pinAttemptsRemain;
        byte _unlockAttemptsRemain;
        ushort _licenseInfo;

        /// <summary>
        /// Assigned in Initialize from the connection id combined with the channel number.
        /// </summary>
        public string Id { get; private set; }
        public string Name => _commandQueue.DeviceConnection.Name;
        /// <summary>
        /// Every hub handler checks this first and fails with BleConnectionNotConnected when the
        /// connection is in any other state.
        /// </summary>
        public bool IsConnected => _commandQueue.DeviceConnection.State == ConnectionState.Connected;
        public bool IsBoot => _commandQueue.DeviceConnection.IsBoot();
        public string Mac => _commandQueue.DeviceConnection.Mac;
        /// <summary>
        /// Set by Initialize; Connection_DeviceStateChanged also passes it to
        /// StateReply.GetDeviceState when parsing state data.
        /// </summary>
        public byte ChannelNo { get; private set; }
        /// <summary>
        /// Like the other notifying properties, the setter stores and raises PropertyChanged with
        /// the property name only when the new value differs, so assigning an unchanged value is
        /// silent.
        /// </summary>
        public string SerialNo
        {
            get => _serialNo;
            protected set
            {
                if (_serialNo != value)
                {
                    _serialNo = value;
                    PropertyChanged.SafeInvoke(this, nameof(SerialNo), _log);
                }
            }
        }
        public byte FirmwareDeviceType
        {
            get => _firmwareDeviceType;
            protected set
            {
                if (_firmwareDeviceType != value)
                {
                    _firmwareDeviceType = value;
                    PropertyChanged.SafeInvoke(this, nameof(FirmwareDeviceType), _log);
                }
            }
        }
        /// <summary>
        /// Version overloads != to compare version numbers, so a different Version instance holding
        /// the same numbers raises no notification.
        /// </summary>
        public Version FirmwareVersion
        {
            get => _firmwareVersion;
            protected set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    PropertyChanged.SafeInvoke(this, nameof(FirmwareVersion), _log);
                }
            }
        }
        public Version BootloaderVersion
        {
            get => _bootloaderVersion;
            protected set
            {
                if (_bootloaderVersion != value)
                {
                    _bootloaderVersion = value;
                    PropertyChanged.SafeInvoke(this, nameof(BootloaderVersion), _log);
                }
            }
        }
        public uint StorageTotalSize
        {
            get => _storageTotalSize;
            protected set
            {
                if (_storageTotalSize != value)
                {
                    _storageTotalSize = value;
                    PropertyChanged.SafeInvoke(this, nameof(StorageTotalSize), _log);
                }
            }
        }
        public uint StorageFreeSize
        {
            get => _storageFreeSize;
            protected set
            {
                if (_storageFreeSize != value)
                {
                    _storageFreeSize = value;
                    PropertyChanged.SafeInvoke(this, nameof(StorageFreeSize), _log);
                }
            }
        }
        public uint StorageTimestamp
        {
            get => _storageTimestamp;
            protected set
            {
                if (_storageTimestamp != value)
                {
                    _storageTimestamp = value;
                    PropertyChanged.SafeInvoke(this, nameof(StorageTimestamp), _log);
                }
            }
        }

        /// <summary>
        /// Initialized is raised only on a false-to-true transition and before PropertyChanged;
        /// going back to false raises only PropertyChanged.
        /// </summary>
        public bool IsInitialized
        {
            get => _isInitialized;
            protected set
            {
                if (_isInitialized != value)
                {
                    _isInitialized = value;

                    if (_isInitialized)
                        Initialized.SafeInvoke(this, EventArgs.Empty, _log);

                    PropertyChanged.SafeInvoke(this, nameof(IsInitialized), _log);
                }
            }
        }

        /// <summary>
        /// Mirrors IsInitialized: Authorized fires only when this becomes true, which happens
        /// through the AccessLevel setter.
        /// </summary>
        public bool IsAuthorized
        {
            get => _isAuthorized;
            protected set
            {
                if (_isAuthorized != value)
                {
                    _isAuthorized = value;

                    if (_isAuthorized)
                        Authorized.SafeInvoke(this, EventArgs.Empty, _log);

                    PropertyChanged.SafeInvoke(this, nameof(IsAuthorized), _log);
                }
            }
        }

        public bool IsErrorState
        {
            get => _isErrorState;
            protected set
            {
                if (_isErrorState != value)
                {
                    _isErrorState = value;

                    // Leaving the error state also clears ErrorMessage, whose own PropertyChanged
                    // is raised before the one for IsErrorState.
                    if (!_isErrorState)
                        ErrorMessage = null;

                    PropertyChanged.SafeInvoke(this, nameof(IsErrorState), _log);
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            protected set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    PropertyChanged.SafeInvoke(this, nameof(ErrorMessage), _log);
                }
            }
        }
        /// <summary>
        /// Exact double comparison; a change raises ProximityChanged with the new value and then
        /// PropertyChanged.
        /// </summary>
        public double Proximity
        {
            get => _proximity;
            protected set
            {
                if (_proximity != value)
                {
                    _proximity = value;
                    ProximityChanged.SafeInvoke(this, _proximity, _log);
                    PropertyChanged.SafeInvoke(this, nameof(Proximity), _log);
                }
            }
        }

        public sbyte Battery
        {
            get => _battery;
            protected set
            {
                if (_battery != value)
                {
                    _battery = value;
                    BatteryChanged.SafeInvoke(this, _battery, _log);
                    PropertyChanged.SafeInvoke(this, nameof(Battery), _log);
                }
            }
        }

        /// <summary>
        /// A null current value always counts as a change, so assigning null while already null
        /// raises the events again. wasLocked is read before the overwrite so Locked fires only on
        /// an unlocked-to-locked transition. The order is AccessLevelChanged, PropertyChanged, the
        /// IsAuthorized update (which may raise Authorized), then Locked.
        /// </summary>
        public AccessLevel AccessLevel
        {
            get => _accessLevel;
            protected set
            {
                if (_accessLevel is null || !_accessLevel.Equals(value))
                {
                    bool wasLocked = _accessLevel?.IsLocked == true;
                    _accessLevel = value;
                    AccessLevelChanged.SafeInvoke(this, _accessLevel, _log);
                    PropertyChanged.SafeInvoke(this, nameof(AccessLevel), _log);

                    // IsAuthorized follows IsAllOk, and a null level forces it to false.
                    if (AccessLevel != null)
                        IsAuthorized = AccessLevel.IsAllOk;
                    else
                        IsAuthorized = false;

                    if (!wasLocked && _accessLevel?.IsLocked == true)
                        Locked.SafeInvoke(this, EventArgs.Empty, _log);
                }
            }
        }
        /// <summary>
        /// Any differing byte counts as a modification, including the wrap from 255 to 0, so
        /// StorageModified fires after PropertyChanged on every counter change.
        /// </summary>
        public byte StorageUpdateCounter
        {
            get => _storageUpdateCounter;
            protected set
            {
                if (_storageUpdateCounter != value)
                {
                    _storageUpdateCounter = value;
                    PropertyChanged.SafeInvoke(this, nameof(StorageUpdateCounter), _log);
                    StorageModified.SafeInvoke(this, EventArgs.Empty, _log);
                }
            }
        }

        public DateTime DeviceTime
        {
            get => _deviceTime;
            protected set
            {
                if (_deviceTime != value)
                {
                    _deviceTime = value;
                    PropertyChanged.SafeInvoke(this, nameof(DeviceTime), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(MaxMessageSize), _log);
                }
            }
        }
        /// <summary>
        /// Unlike most of these properties, the setter is public, so outside code can change it and
        /// trigger notification.
        /// </summary>
        public sbyte OtherConnections
        {
            get => _otherConnections;
            set
            {
                if (_otherConnections != value)
                {
                    _otherConnections = value;
                    PropertyChanged.SafeInvoke(this, nameof(OtherConnections), _log);
                }
            }
        }
        /// <summary>
        /// Has no backing field; IsLockedByCode and IsLockedByPin raise PropertyChanged for
        /// IsLocked whenever they change, even when the combined value stays the same, for example
        /// a code lock already set when a pin lock is added.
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
                    PropertyChanged.SafeInvoke(this, nameof(IsLocked), _log);
                    PropertyChanged.SafeInvoke(this, nameof(IsLockedByCode), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(IsLocked), _log);
                    PropertyChanged.SafeInvoke(this, nameof(IsLockedByPin), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(IsCanUnlock), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(UnlockAttemptsRemain), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(MinPinLength), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(PinAttemptsRemain), _log);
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
                    PropertyChanged.SafeInvoke(this, nameof(LicenseInfo), _log);
                }
            }
        }

        /// <summary>
        /// Exposes the connection owned by the queue bound in Initialize.
        /// </summary>
        public IConnectionController DeviceConnection => _commandQueue.DeviceConnection;

        /// <summary>
        /// Raised from HubConnection_Closed without the closing exception.
        /// </summary>
        public event EventHandler HubConnectionClosed;

        public event EventHandler<sbyte> RssiReceived;
        public event EventHandler<sbyte> BatteryChanged;
        public event EventHandler<double> ProximityChanged;

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<EventArgs> Authorized;

        /// <summary>
        /// Raised by SetErrorState each time the queue reports a transmit error.
        /// </summary>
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


        #endregion

        /// <summary>
        /// The lambda passed to AccessTokenProvider captures the hesAddress variable, so token
        /// requests use the address as adjusted by EnsureTrailingChar, not the raw argument.
        /// </summary>
        public SignalRRemoteDeviceProxy(Device.Device device, bool isLegacyConenction, string hesAddress, string workstationId,
            IAuthTokenProvider authTokenProvider, Logging.ILog log)
        {
            _log = new Logging.Logger("SignalRRemoteDeviceProxy", log);

            _defaultTimeout = 10000;
            _device = device;
            // Runs before any caller can subscribe to this instance's events, so the notifications
            // its setters raise reach no handler.
            SetProperties();

            // hesAddress is passed by reference so that "deviceHub" is appended after a trailing
            // "/", for example "host/api" becoming "host/api/deviceHub".
            StringUtils.EnsureTrailingChar(ref hesAddress, "/");

            _hubConnection = new HubConnectionBuilder()
                .WithUrl(hesAddress + "deviceHub", options =>
                {
                    // The hub identifies the caller by these two headers, the device serial number
                    // and the workstation id.
                    options.Headers["DeviceId"] = device.SerialNo;
                    options.Headers["WorkstationId"] = workstationId;

                    // With isLegacyConenction set, no access token provider is attached, so the
                    // connection carries no bearer token.
                    if (!isLegacyConenction)
                        options.AccessTokenProvider = () => authTokenProvider.GetToken(hesAddress);
                })
                .Build();

            // Each registered callback calls an async void method, so the callback returns at that
            // method's first await and the hub does not wait for the device work.
            this._hubConnection.On<byte[], byte[], byte>("SendVerifyCommand", (pubKeyH, nonceH, verifyChannelNo) =>
            {
                OnVerifyCommand(pubKeyH, nonceH, verifyChannelNo);
            });

            // Remote encrypted commands go through the command queue with the default timeout,
            // because no timeout argument is passed.
            this._hubConnection.On<EncryptedRequest>("SendRemoteCommand", (encryptedRequest) =>
            {
                SendRequestAndWaitResponseAsync(encryptedRequest);
            });

            // Control requests bypass the queue and go straight to the connection, with no reply
            // sent to the hub.
            this._hubConnection.On<ControlRequest>("SendControlRemoteCommand", (controlRequest) =>
            {
                SendControlRequest(controlRequest);
            });

            // Resets encryption on the given channel; failures are only logged.
            this._hubConnection.On<byte>("SendResetChannel", (channelNo) =>
            {
                OnResetChannel(channelNo);
            });

            this._hubConnection.On("SendGetRootKeyCommand", () =>
            {
                OnGetRootKeyCommand();
            });

            this._hubConnection.On("SendGetCurveFormat", () =>
            {
                OnGetCurveFormat();
            });
        }

        /// <summary>
        /// Assigning AccessLevel here also sets IsAuthorized from its IsAllOk value through that
        /// setter.
        /// </summary>
        void SetProperties()
        {
            SerialNo = _device.SerialNo;
            FirmwareDeviceType = _device.FirmwareDeviceType;
            FirmwareVersion = _device.FirmwareVersion;
            BootloaderVersion = _device.BootloaderVersion;
            StorageTotalSize = _device.StorageTotalSize;
            StorageFreeSize = _device.StorageFreeSize;
            StorageTimestamp = _device.StorageTimestamp;
            AccessLevel = _device.AccessLevel;
            IsLockedByCode = _device.IsLockedByCode;
            IsLockedByPin = _device.IsLockedByPin;
            IsCanUnlock = _device.IsCanUnlock;
            UnlockAttemptsRemain = _device.UnlockAttemptsRemain;
            MinPinLength = _device.MinPinLength;
            PinAttemptsRemain = _device.PinAttemptsRemain;
            Battery = _device.Battery;
            DeviceTime = _device.DeviceTime;
            MaxMessageSize = _device.MaxMessageSize;
            LicenseInfo = _device.LicenseInfo;
        }

        /// <summary>
        /// Must run before properties that read the connection are used; a null queue throws
        /// ArgumentNullException before any state changes.
        /// </summary>
        public void Initialize(CommandQueue commandQueue, byte channel)
        {
            _commandQueue = commandQueue ?? throw new ArgumentNullException(nameof(commandQueue));
            ChannelNo = channel;
            Id = BleUtils.ConnectionIdToChannelId(_commandQueue.DeviceConnection.Id, channel);
            // Start unsubscribes before resubscribing, so this subscription is not doubled when
            // Start follows Initialize.
            SubscribeToQueueAndConnectionEvents();
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one Closed handler and one set of
        /// queue handlers however many times Start is called; the hub starts last so handlers are
        /// in place first.
        /// </summary>
        public async Task Start()
        {
            _hubConnection.Closed -= HubConnection_Closed;
            _hubConnection.Closed += HubConnection_Closed;
            if (_commandQueue != null)
            {
                UnsubscribeFromQueueAndConnectionEvents();
                SubscribeToQueueAndConnectionEvents();
            }
            await _hubConnection.StartAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the hub before detaching, so no Closed handler remains for a later restart to
        /// duplicate.
        /// </summary>
        public async Task Shutdown()
        {
            await _hubConnection.StopAsync().ConfigureAwait(false);
            _hubConnection.Closed -= HubConnection_Closed;
            if (_commandQueue != null)
                UnsubscribeFromQueueAndConnectionEvents();
        }

        #region Incoming Requests from HES to device methods
        /// <summary>
        /// A success sends (result, null) to VerifyCommandResponse; any failure sends (null,
        /// message) instead. If the hub answered with a non-Ok code, its Message is sent; otherwise
        /// the exception text is used.
        /// </summary>
        private async void OnVerifyCommand(byte[] pubKeyH, byte[] nonceH, byte verifyChannelNo)
        {
            HesResponse hesResponse = null;
            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                // Runs on _device, not the queue; a thrown exception skips the hub invoke and goes
                // to the error reply.
                var verifyResult = await _device.VerifyEncryption(pubKeyH, nonceH, verifyChannelNo).ConfigureAwait(false);

                // Send data to Hub Server
                hesResponse = await _hubConnection.InvokeAsync<HesResponse>("VerifyCommandResponse", verifyResult, null)
                    .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                // Turning a non-Ok hub code into an exception routes it through the catch block,
                // where hesResponse is already set, so the hub's own message is echoed back.
                if (hesResponse.Code != ValvavanErrorCode.Ok)
                    throw new ValvavanException(hesResponse.Code);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);

                string data = hesResponse != null ? hesResponse.Message : ex.Message;

                await SendErrorMessageReply("VerifyCommandResponse", data);
            }
        }

        /// <summary>
        /// Unlike the other hub requests, this one sends nothing back; not-connected and reset
        /// failures are only logged.
        /// </summary>
        private async void OnResetChannel(byte channelNo)
        {
            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                await _device.ResetEncryption(channelNo);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);
            }
        }

        /// <summary>
        /// Same flow as OnVerifyCommand, with GetRootKeyCommandResponse as both the success and the
        /// error reply method.
        /// </summary>
        private async void OnGetRootKeyCommand()
        {
            HesResponse fResponse = null;
            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                var deviceRootKeyResult = await _device.GetRootKey().ConfigureAwait(false);
                fResponse = await _hubConnection.InvokeAsync<HesResponse>("GetRootKeyCommandResponse", deviceRootKeyResult, null)
                    .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                if (fResponse.Code != ValvavanErrorCode.Ok)
                    throw new ValvavanException(fResponse.Code);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);

                string data = fResponse != null ? fResponse.Message : ex.Message;

                await SendErrorMessageReply("GetRootKeyCommandResponse", data);
            }
        }

        /// <summary>
        /// Same flow as OnVerifyCommand, using GetCurveFormatResponse for both the result and any
        /// error reply.
        /// </summary>
        private async void OnGetCurveFormat()
        {
            HesResponse fResponse = null;
            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                var curveFormatResult = await _device.GetCurveFormat().ConfigureAwait(false);

                fResponse = await _hubConnection.InvokeAsync<HesResponse>("GetCurveFormatResponse", curveFormatResult, null)
                    .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                if (fResponse.Code != ValvavanErrorCode.Ok)
                    throw new ValvavanException(fResponse.Code);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);
                string data = fResponse != null ? fResponse.Message : ex.Message;

                await SendErrorMessageReply("GetCurveFormatResponse", data);
            }
        }

        /// <summary>
        /// If hesResponse is still null, the catch block replies with the exception text. If the
        /// hub returned a non-Ok code, the catch block skips its reply and the block below sends
        /// the hub's message instead. Either way a failure produces exactly one error reply.
        /// </summary>
        private async void SendRequestAndWaitResponseAsync(EncryptedRequest request, int? timeout = null)
        {
            HesResponse hesResponse = null;

            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                // When called from the hub handler, timeout is null, so the queue always waits
                // _defaultTimeout, which is 10000.
                var result = await _commandQueue
                    .SendRequestAndWaitResponseAsync(request, timeout ?? _defaultTimeout);

                hesResponse = await _hubConnection.InvokeAsync<HesResponse>("RemoteCommandResponse", result, null)
                    .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                if (hesResponse.Code != ValvavanErrorCode.Ok)
                    throw new ValvavanException(hesResponse.Code);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);

                if (hesResponse == null)
                    await SendErrorMessageReply("RemoteCommandResponse", ex.Message);
            }

            // Reached only when the hub answered with a non-Ok code; a failure of this second
            // invoke is logged and not retried.
            if (hesResponse != null && hesResponse.Code != ValvavanErrorCode.Ok)
            {
                try
                {
                    var response = await _hubConnection.InvokeAsync<HesResponse>("RemoteCommandResponse", null, hesResponse.Message)
                        .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                    if (response.Code != ValvavanErrorCode.Ok)
                        throw new ValvavanException(response.Code);
                }
                catch (Exception ex)
                {
                    _log.WriteLine(ex.Message, LogErrorSeverity.Information);
                }
            }
        }
        /// <summary>
        /// Failures are only logged; no reply goes to the hub.
        /// </summary>
        private async void SendControlRequest(ControlRequest request)
        {
            try
            {
                if (!IsConnected)
                    throw new ValvavanException(ValvavanErrorCode.BleConnectionNotConnected);

                await _commandQueue.DeviceConnection.SendRequestAsync(request);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);
            }
        }

        /// <summary>
        /// Sends a null result with the error text. Its whole body is inside try/catch, so invoke
        /// failures, timeouts and non-Ok codes are logged and never reach the caller.
        /// </summary>
        private async Task SendErrorMessageReply(string methodName, string data)
        {
            try
            {
                var hesResponse = await _hubConnection.InvokeAsync<HesResponse>(methodName, null, data)
                    .HubTimeoutAfter(SdkConfig.HesRequestTimeout).ConfigureAwait(false);

                if (hesResponse.Code != ValvavanErrorCode.Ok)
                    throw new ValvavanException(hesResponse.Code);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex.Message, LogErrorSeverity.Information);
            }
        }
        #endregion

        #region Incoming Channel events and commands
        /// <summary>
        /// Must list the same handlers as UnsubscribeFromQueueAndConnectionEvents, because Start
        /// relies on the pair to avoid duplicate subscriptions.
        /// </summary>
        private void SubscribeToQueueAndConnectionEvents()
        {
            //  Connection
            _commandQueue.DeviceConnection.ConnectionStateChanged += Connection_ConnectionStateChanged;
            _commandQueue.DeviceConnection.DeviceStateChanged += Connection_DeviceStateChanged;
            _commandQueue.DeviceConnection.OperationCancelled += Connection_OperationCancelled;
            _commandQueue.DeviceConnection.WipeFinished += Connection_DeviceWipeFinished;
            _commandQueue.DeviceConnection.FingerprintStateChanged += Connection_FingerprintStateChanged;

            //  Command Queue
            _commandQueue.TransmitErrorOccured += ErrorOccured_Handler;
        }

        private void UnsubscribeFromQueueAndConnectionEvents()
        {
            //  Connection
            _commandQueue.DeviceConnection.ConnectionStateChanged -= Connection_ConnectionStateChanged;
            _commandQueue.DeviceConnection.DeviceStateChanged -= Connection_DeviceStateChanged;
            _commandQueue.DeviceConnection.OperationCancelled -= Connection_OperationCancelled;
            _commandQueue.DeviceConnection.WipeFinished -= Connection_DeviceWipeFinished;
            _commandQueue.DeviceConnection.FingerprintStateChanged -= Connection_FingerprintStateChanged;

            //  Command Queue
            _commandQueue.TransmitErrorOccured -= ErrorOccured_Handler;
        }

        /// <summary>
        /// The error code's enum name becomes ErrorMessage, and the instance is marked invalidated.
        /// </summary>
        private void ErrorOccured_Handler(object sender, ValvavanErrorCode e)
        {
            SetErrorState(e.ToString());
        }
        #endregion

        /// <summary>
        /// Matches the Task-returning signature of HubConnection.Closed; the exception argument is
        /// not forwarded.
        /// </summary>
        private Task HubConnection_Closed(Exception arg)
        {
            HubConnectionClosed?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the flag before the message, so IsErrorState's PropertyChanged comes first;
        /// DeviceInstanceInvalidated fires on every call, even when already in the error state.
        /// </summary>
        private void SetErrorState(string errorMessage)
        {
            IsErrorState = true;
            ErrorMessage = errorMessage;
            DeviceInstanceInvalidated.SafeInvoke(this, new DeviceInstanceInvalidatedEventArgs(), _log);
        }

        #region Incoming Connection events and commands
        /// <summary>
        /// On a disconnect, proximity and battery are zeroed and the initialized and authorized
        /// flags are cleared, while AccessLevel keeps its last value; the IsConnected
        /// PropertyChanged is raised last in both branches.
        /// </summary>
        private void Connection_ConnectionStateChanged(object sender, EventArgs e)
        {
            ConnectionStateChanged.SafeInvoke(this, EventArgs.Empty, _log);
            if (IsConnected)
                Connected.SafeInvoke(this, EventArgs.Empty, _log);
            else
            {
                Disconnected.SafeInvoke(this, EventArgs.Empty, _log);
                Proximity = 0;
                Battery = 0;
                IsInitialized = false;
                IsAuthorized = false;
            }

            PropertyChanged.SafeInvoke(this, nameof(IsConnected), _log);
        }
        /// <summary>
        /// ButtonPressed is raised before the properties are refreshed, and DeviceStateChanged is
        /// raised last, once every property holds the new values.
        /// </summary>
        private void Connection_DeviceStateChanged(object sender, byte[] data)
        {
            // Note: we received channel number from someone else, but it's still our job to apply that channel number to {_deviceState}
            StateReply.GetDeviceState(_deviceState, data, ChannelNo);

            if (_deviceState.Button != ButtonPressCode.None)
                ButtonPressed.SafeInvoke(this, _deviceState.Button, _log);

            // Converts the raw RSSI into the proximity value, so Proximity changes only when the
            // converted value differs.
            Proximity = BleUtils.RssiToProximity(_deviceState.Rssi);
            Battery = _deviceState.Battery;
            // May also raise AccessLevelChanged, Authorized and Locked through that setter.
            AccessLevel = _deviceState.AccessLevel;
            PinAttemptsRemain = _deviceState.PinAttemptsRemain;
            StorageUpdateCounter = _deviceState.StorageUpdateCounter;
            OtherConnections = _deviceState.OtherConnections;
            DeviceStateChanged.SafeInvoke(this, new DeviceStateEventArgs(_deviceState), _log);
        }
        private void Connection_OperationCancelled(object sender, EventArgs e)
        {
            OperationCancelled.SafeInvoke(this, EventArgs.Empty, _log);
        }
        private void Connection_DeviceWipeFinished(object sender, FwWipeStatus status)
        {
            WipeFinished.SafeInvoke(this, new WipeFinishedEventtArgs(status), _log);
        }
        /// <summary>
        /// Parses the raw bytes into a reply and copies Status, Id, MatchScore and Data into a new
        /// FingerprintState for each notification.
        /// </summary>
        private void Connection_FingerprintStateChanged(object sender, byte[] data)
        {
            FinterprintStateReply resp = new FinterprintStateReply(data);
            var state = new FingerprintState()
            {
                Status = resp.Status,
                Id = resp.Id,
                MatchScore = resp.MatchScore,
                Data = resp.Data
            };
            FingerprintStateChanged.SafeInvoke(this, new FingerprintStateEventArgs(state), _log);
        }
        #endregion

        #region User Properties
        /// <summary>
        /// A missing key returns default(T), and a null key throws ArgumentNullException from the
        /// dictionary. A stored value of another type fails the cast: after SetUserProperty("x",
        /// 5), GetUserProperty&lt;int&gt;("x") returns 5, but GetUserProperty&lt;long&gt;("x")
        /// throws InvalidCastException because a boxed int cannot unbox to long.
        /// </summary>
        public T GetUserProperty<T>(string property)
        {
            if (_userProperties.TryGetValue(property, out object value))
            {
                return (T)value;
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Adds or overwrites the key, then raises PropertyChanged with the key itself as the name
        /// on every call, even when the value is unchanged.
        /// </summary>
        public void SetUserProperty<T>(string property, T value)
        {
            _userProperties.AddOrUpdate(property, value, (k, v) => value);
            PropertyChanged.SafeInvoke(this, property, _log);
        }
        #endregion
    }
}
