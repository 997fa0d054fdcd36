using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Common.Utils;
using Valvavan.BLE.Mobile.Interface;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Microsoft.Extensions.Logging;

namespace Valvavan.BLE.Mobile;

/// <summary>
/// A set-up BLE link to one workstation. Commands are framed with <see cref="BleProtocol"/> and
/// written to the Valvavan characteristic; replies and the workstation's own commands (desktop
/// status, disconnect request) arrive as notifications on the same characteristic.
/// </summary>
public sealed class BleWorkstationConnection : IDisposable
{
    /// <summary>
    /// How long a command waits for its write and for the workstation's reply.
    /// </summary>
    private const int ResponseTimeoutMs = 10000;

    private readonly IDevice _device;
    private readonly IAdapter _adapter;
    private readonly IBleCentralAdapter _centralAdapter;
    private readonly Guid _workstationId;
    private readonly ILogger _logger;
    private readonly IKeepaliveHost _keepaliveHost;
    private readonly BoundedGattOperation _writeOperation;
    private readonly BoundedGattOperation _readOperation;
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly TaskCompletionSource<bool> _statusTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CancellationTokenSource _lifetimeCts = new();
    private ICharacteristic _characteristic;
    private Func<byte[], Task<int>> _isolatedWrite;
    private TaskCompletionSource<BleIncomingMessage> _pendingResponse;
    private byte _pendingCommandCode;
    private int _disposed;

    /// <summary>
    /// Plugin-assigned id of the device, saved for the next connect to this workstation.
    /// </summary>
    public Guid BleDeviceId => _device.Id;

    public bool IsConnected => Volatile.Read(ref _disposed) == 0 && _device.State == DeviceState.Connected;

    /// <summary>
    /// Last desktop status the workstation reported; meaningful only when <see cref="IsCanLogonKnown"/>.
    /// </summary>
    public bool CanLogon { get; private set; }

    public bool IsCanLogonKnown { get; private set; }

    /// <summary>
    /// Raised with each desktop status the workstation reports on the link.
    /// </summary>
    public event EventHandler<CanLogonChangedEventArgs> CanLogonChanged;

    private BleWorkstationConnection(IDevice device, IAdapter adapter, IBleCentralAdapter centralAdapter,
        Guid workstationId, ILogger logger, IKeepaliveHost keepaliveHost)
    {
        _device = device;
        _adapter = adapter;
        _centralAdapter = centralAdapter;
        _workstationId = workstationId;
        _logger = logger;
        _keepaliveHost = keepaliveHost ?? NullKeepaliveHost.Instance;
        _writeOperation = new BoundedGattOperation("characteristic write", device.Id.ToString(), logger);
        _readOperation = new BoundedGattOperation("status read", device.Id.ToString(), logger);

        // A link that drops ends the connection, and a command waiting for its reply fails at once.
        if (_centralAdapter != null)
        {
            _centralAdapter.DeviceDisconnected += CentralAdapter_DeviceDisconnected;
            _centralAdapter.DeviceConnectionLost += CentralAdapter_DeviceConnectionLost;
        }
        else
        {
            _adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
        }
    }

    /// <summary>
    /// Sets up the link on a connected device through the plugin adapter.
    /// </summary>
    public static Task<BleWorkstationConnection> CreateAsync(IDevice device, IAdapter adapter, Guid workstationId, ILogger logger)
        => new BleWorkstationConnection(device, adapter, null, workstationId, logger, null)
            .SetUpAsync(null, 3000, 3000, 5000, null);

    /// <summary>
    /// Sets up the link on a connected device: finds the characteristic and subscribes to it
    /// (bounded by <paramref name="channelSetupTimeoutMs"/>), then waits for the desktop status.
    /// A status the workstation has not pushed within <paramref name="statusRequestDelayMs"/> is
    /// requested by reading the characteristic, bounded by <paramref name="statusTimeoutProvider"/>'s
    /// value (called when the status step starts) or else <paramref name="statusReadTimeoutMs"/>.
    /// A status that never arrives leaves <see cref="IsCanLogonKnown"/> false.
    /// </summary>
    public static Task<BleWorkstationConnection> CreateAsync(IDevice device, IBleDeviceInfo deviceInfo, IBleCentralAdapter centralAdapter,
        Guid workstationId, ILogger logger, int statusRequestDelayMs = 3000, int statusReadTimeoutMs = 3000,
        IKeepaliveHost keepaliveHost = null, int channelSetupTimeoutMs = 5000, Func<int> statusTimeoutProvider = null)
        => new BleWorkstationConnection(device, null, centralAdapter, workstationId, logger, keepaliveHost)
            .SetUpAsync(deviceInfo, statusRequestDelayMs, statusReadTimeoutMs, channelSetupTimeoutMs, statusTimeoutProvider);

    private async Task<BleWorkstationConnection> SetUpAsync(IBleDeviceInfo deviceInfo, int statusRequestDelayMs,
        int statusReadTimeoutMs, int channelSetupTimeoutMs, Func<int> statusTimeoutProvider)
    {
        try
        {
            var setup = new BoundedGattOperation("channel setup", _device.Id.ToString(), _logger);
            _characteristic = await setup.RunAsync(FindCharacteristicAsync, channelSetupTimeoutMs);
            _isolatedWrite = deviceInfo?.CreateIsolatedWrite(_device, _characteristic);
            _characteristic.ValueUpdated += Characteristic_ValueUpdated;
            await setup.RunAsync(async () =>
            {
                await _characteristic.StartUpdatesAsync();
                return true;
            }, channelSetupTimeoutMs);

            int statusTimeoutMs = statusTimeoutProvider?.Invoke() ?? statusReadTimeoutMs;
            await Task.WhenAny(_statusTcs.Task, Task.Delay(statusRequestDelayMs));
            if (!IsCanLogonKnown && statusTimeoutMs > 0)
                await RequestStatusAsync(statusTimeoutMs);

            if (IsCanLogonKnown)
                _logger.LogInformation("Workstation {WorkstationId} connected, CanLogon={CanLogon}", _workstationId, CanLogon);
            else
                _logger.LogWarning("Workstation {WorkstationId} did not report its desktop status within {TimeoutMs} ms", _workstationId, statusTimeoutMs);

            _ = SendRssiUpdatesAsync(_lifetimeCts.Token);
            return this;
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// The Valvavan service and characteristic; workstations still offering the old 0x1234
    /// service are served through its 0x1235 characteristic.
    /// </summary>
    private async Task<ICharacteristic> FindCharacteristicAsync()
    {
        IService service = await _device.GetServiceAsync(BleDefines.ServiceUuid);
        Guid characteristicUuid = BleDefines.CharacteristicUuid;
        if (service == null)
        {
            service = await _device.GetServiceAsync(BleDefines.GenerateServiceUuid(BleDefines.OldServiceId))
                ?? throw new InvalidOperationException("Required service not found");
            characteristicUuid = BleDefines.GenerateCharacteristicUuid(BleDefines.OldCharacteristicId);
        }

        return await service.GetCharacteristicAsync(characteristicUuid)
            ?? throw new InvalidOperationException("Required characteristic not found");
    }

    private async Task RequestStatusAsync(int timeoutMs)
    {
        try
        {
            var (data, resultCode) = await _readOperation.RunAsync(() => _characteristic.ReadAsync(), timeoutMs);
            if (resultCode == 0 && data is { Length: > 0 })
                HandlePacket(data);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Desktop status read from workstation {WorkstationId} failed", _workstationId);
        }
    }

    /// <summary>
    /// Sends the command and, when it expects a response, waits for it. Returns null for a
    /// command that expects none. One command is on the link at a time.
    /// </summary>
    /// <exception cref="BleResponseTimeoutException">No response in time.</exception>
    /// <exception cref="BleLinkClosedException">The link closed before the response.</exception>
    public async Task<BleOutgoingCommandResponse> SendCommandAsync(BleCommand command)
    {
        await _sendLock.WaitAsync();
        try
        {
            using var backgroundTask = _keepaliveHost.BeginBackgroundTask($"BLE command 0x{command.CommandCode:X2}");

            TaskCompletionSource<BleIncomingMessage> response = null;
            if (command.IsResponseExpected)
            {
                response = new TaskCompletionSource<BleIncomingMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
                _pendingCommandCode = command.CommandCode;
                _pendingResponse = response;
                if (Volatile.Read(ref _disposed) != 0)
                    throw new BleLinkClosedException();
            }

            byte[] packet = command.CreateMessageData();
            _logger.LogDebug("BLE to {WorkstationId}: {Packet}", _workstationId, BlePacketLog.Describe(packet));
            int status = await _writeOperation.RunAsync(
                () => _isolatedWrite != null ? _isolatedWrite(packet) : _characteristic.WriteAsync(packet),
                ResponseTimeoutMs);
            if (status != 0)
                throw new WriteCharacteristicException($"Failed to write command 0x{command.CommandCode:X2}", status);

            if (response == null)
                return null;

            try
            {
                return BleOutgoingCommandResponse.FromMessage(await response.Task.TimeoutAfter(ResponseTimeoutMs));
            }
            catch (TimeoutException)
            {
                throw new BleResponseTimeoutException();
            }
        }
        finally
        {
            _pendingResponse = null;
            _sendLock.Release();
        }
    }

    private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e) => HandlePacket(e.Characteristic.Value);

    private void HandlePacket(byte[] data)
    {
        try
        {
            _logger.LogDebug("BLE from {WorkstationId}: {Packet}", _workstationId, BlePacketLog.Describe(data));
            var message = new BleIncomingMessage(data);
            if (!message.IsComplete)
            {
                _logger.LogWarning("Incomplete packet from workstation {WorkstationId} ignored", _workstationId);
                return;
            }

            if (message.IsResponse)
            {
                var pending = _pendingResponse;
                if (pending != null && message.CommandCode == _pendingCommandCode)
                    pending.TrySetResult(message);
                else
                    _logger.LogWarning("Unexpected response to 0x{CommandCode:X2} from workstation {WorkstationId}", message.CommandCode, _workstationId);
                return;
            }

            switch ((BleCoreCommands)message.CommandCode)
            {
                case BleCoreCommands.DesktopStatusNotification:
                    var desktopStatus = new Commands.DesktopStatusCommand(message);
                    CanLogon = desktopStatus.CanLogon;
                    IsCanLogonKnown = true;
                    _statusTcs.TrySetResult(true);
                    _logger.LogInformation("Workstation {WorkstationId} reports CanLogon={CanLogon}", _workstationId, CanLogon);
                    CanLogonChanged?.Invoke(this, new CanLogonChangedEventArgs(_workstationId, CanLogon));
                    break;

                case BleCoreCommands.DisconnectRequest:
                    var disconnectRequest = new Commands.DisconnectRequestCommand(message);
                    _logger.LogInformation("Workstation {WorkstationId} requested disconnect: {Reason}", _workstationId, disconnectRequest.Reason ?? "no reason given");
                    Dispose();
                    break;

                default:
                    _logger.LogDebug("Command 0x{CommandCode:X2} from workstation {WorkstationId} ignored", message.CommandCode, _workstationId);
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Malformed packet from workstation {WorkstationId}", _workstationId);
        }
    }

    /// <summary>
    /// Reports the phone's signal strength to the workstation every <see cref="BleDefines.RSSI_UPDATE_INTERVAL_MS"/>
    /// while the link is up.
    /// </summary>
    private async Task SendRssiUpdatesAsync(CancellationToken token)
    {
        while (IsConnected)
        {
            try
            {
                await Task.Delay(BleDefines.RSSI_UPDATE_INTERVAL_MS, token);
                if (await _device.UpdateRssiAsync())
                    await SendCommandAsync(new Commands.RssiUpdateCommand(_device.Rssi));
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "RSSI update to workstation {WorkstationId} failed", _workstationId);
            }
        }
    }

    private void CentralAdapter_DeviceDisconnected(object sender, IDevice device) => OnLinkClosed(device);

    private void CentralAdapter_DeviceConnectionLost(object sender, DeviceConnectionLostEventArgs e) => OnLinkClosed(e.Device);

    private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e) => OnLinkClosed(e.Device);

    private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e) => OnLinkClosed(e.Device);

    private void OnLinkClosed(IDevice device)
    {
        if (device?.Id != _device.Id)
            return;

        _logger.LogInformation("BLE link to workstation {WorkstationId} closed", _workstationId);
        Dispose();
    }

    /// <summary>
    /// Ends the connection and releases the device: a command waiting for its reply fails with
    /// <see cref="BleLinkClosedException"/>, and the device is disconnected in the background.
    /// </summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;

        _lifetimeCts.Cancel();
        _statusTcs.TrySetResult(false);
        _pendingResponse?.TrySetException(new BleLinkClosedException());

        if (_centralAdapter != null)
        {
            _centralAdapter.DeviceDisconnected -= CentralAdapter_DeviceDisconnected;
            _centralAdapter.DeviceConnectionLost -= CentralAdapter_DeviceConnectionLost;
        }
        else
        {
            _adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
        }

        if (_characteristic != null)
            _characteristic.ValueUpdated -= Characteristic_ValueUpdated;

        _ = ReleaseDeviceAsync();
    }

    private async Task ReleaseDeviceAsync()
    {
        try
        {
            if (_characteristic != null && _device.State == DeviceState.Connected)
                await _characteristic.StopUpdatesAsync();

            if (_centralAdapter != null)
                await _centralAdapter.DisconnectDeviceAsync(_device);
            else
                await _adapter.DisconnectDeviceAsync(_device);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not release the device of workstation {WorkstationId}", _workstationId);
        }
    }
}
