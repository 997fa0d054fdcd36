using System.Diagnostics;
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Mobile.Helpers;
using Valvavan.BLE.Mobile.Interface;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Extensions.Logging;

namespace Valvavan.BLE.Mobile;

/// <summary>
/// The phone's BLE links to workstations: at most one <see cref="BleWorkstationConnection"/> per
/// workstation id, each set up by a <see cref="WorkstationConnectionProc"/>. Connects run one at a
/// time through <see cref="GlobalBleGuard"/>; a newer connect to the same workstation replaces the
/// one still running.
/// </summary>
public sealed class BluetoothService
{
    private readonly IBleCentralAdapter _centralAdapter;
    private readonly IBleDeviceInfo _deviceInfo;
    private readonly IPermissionService _permissionService;
    private readonly IKeepaliveHost _keepaliveHost;
    private readonly ILogger<BluetoothService> _logger;
    private readonly object _sync = new();
    private readonly Dictionary<Guid, BleWorkstationConnection> _connections = new();

    /// <summary>
    /// The running connect per workstation; cancelled when a newer connect to it starts.
    /// </summary>
    private readonly Dictionary<Guid, CancellationTokenSource> _attempts = new();

    /// <summary>
    /// A device a failed or replaced attempt left still linked, tried first by the next connect.
    /// </summary>
    private readonly Dictionary<Guid, IDevice> _leftDevices = new();

    /// <summary>
    /// Raised with the desktop status once a workstation is connected and each time it reports it.
    /// </summary>
    public event EventHandler<CanLogonChangedEventArgs> CanLogonChanged;

    /// <summary>
    /// Raised with the workstation id when its link is closed, by either side.
    /// </summary>
    public event EventHandler<Guid> DeviceDisconnected;

    public BluetoothService(IBleCentralAdapter centralAdapter, IBleDeviceInfo deviceInfo, IPermissionService permissionService,
        ILogger<BluetoothService> logger, IKeepaliveHost keepaliveHost = null)
    {
        _centralAdapter = centralAdapter;
        _deviceInfo = deviceInfo;
        _permissionService = permissionService;
        _logger = logger;
        _keepaliveHost = keepaliveHost ?? NullKeepaliveHost.Instance;

        _centralAdapter.DeviceDisconnected += (_, device) => OnLinkClosed(device);
        _centralAdapter.DeviceConnectionLost += (_, e) => OnLinkClosed(e.Device);
    }

    /// <summary>
    /// Asks for the Bluetooth permission and readies the adapter.
    /// </summary>
    /// <exception cref="BluetoothPermissionException">The permission was not granted.</exception>
    /// <exception cref="BluetoothNotAvailableException">The phone has no usable Bluetooth LE.</exception>
    /// <exception cref="BluetoothNotEnabledException">Bluetooth is switched off.</exception>
    public async Task InitializeAsync()
    {
        if (!await _permissionService.RequestBluetoothPermissionAsync())
            throw new BluetoothPermissionException();

        await _centralAdapter.InitializeAsync();

        if (!_centralAdapter.IsAvailable)
            throw new BluetoothNotAvailableException();

        if (!_centralAdapter.IsOn)
            throw new BluetoothNotEnabledException();
    }

    /// <summary>
    /// Returns the workstation's link, connecting first when there is none.
    /// </summary>
    /// <param name="knownBleDeviceId">The plugin device id saved from the last link to this workstation.</param>
    public async Task<BleWorkstationConnection> ConnectToWorkstationAsync(Guid workstationId, Guid? knownBleDeviceId = null,
        CancellationToken cancellationToken = default)
    {
        var existing = GetConnection(workstationId);
        if (existing != null && existing.IsConnected)
            return existing;

        var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        lock (_sync)
        {
            if (_attempts.TryGetValue(workstationId, out var previous))
                previous.Cancel();
            _attempts[workstationId] = attemptCts;
        }

        var slotWait = Stopwatch.StartNew();
        try
        {
            return await GlobalBleGuard.RunAsync(async () =>
            {
                slotWait.Stop();
                // An attempt this one waited behind may already have made the link.
                var current = GetConnection(workstationId);
                if (current != null && current.IsConnected)
                    return current;

                // A link that dropped without its close being seen is let go before connecting again.
                if (current != null)
                {
                    lock (_sync)
                        _connections.Remove(workstationId);
                    current.Dispose();
                }

                IDevice leftDevice;
                lock (_sync)
                    _leftDevices.Remove(workstationId, out leftDevice);

                _logger.LogInformation("Connecting to workstation {WorkstationId} (saved BLE device {BleDeviceId})",
                    workstationId, knownBleDeviceId?.ToString() ?? "none");

                var proc = new WorkstationConnectionProc(workstationId, _centralAdapter, _deviceInfo, _logger,
                    TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(6), 3000, _keepaliveHost);
                BleWorkstationConnection connection;
                try
                {
                    connection = await proc.Run(leftDevice, attemptCts.Token);
                }
                catch (Exception ex)
                {
                    proc.LogSummary(ex.GetType().Name, slotWait.Elapsed);
                    var left = await proc.CleanUpAsync();
                    if (left != null)
                        lock (_sync)
                            _leftDevices[workstationId] = left;
                    throw;
                }

                proc.LogSummary("connected", slotWait.Elapsed);
                AddConnection(workstationId, connection);
                return connection;
            }, attemptCts.Token);
        }
        finally
        {
            lock (_sync)
            {
                if (_attempts.TryGetValue(workstationId, out var running) && running == attemptCts)
                    _attempts.Remove(workstationId);
            }
            attemptCts.Dispose();
        }
    }

    private void AddConnection(Guid workstationId, BleWorkstationConnection connection)
    {
        lock (_sync)
            _connections[workstationId] = connection;

        connection.CanLogonChanged += (_, e) => CanLogonChanged?.Invoke(this, e);
        CanLogonChanged?.Invoke(this, new CanLogonChangedEventArgs(workstationId, connection.CanLogon));
    }

    /// <summary>
    /// Closes the workstation's link; nothing happens when there is none.
    /// </summary>
    public Task DisconnectAsync(Guid workstationId)
    {
        BleWorkstationConnection connection;
        lock (_sync)
        {
            if (!_connections.Remove(workstationId, out connection))
                return Task.CompletedTask;
        }

        _logger.LogInformation("Disconnecting workstation {WorkstationId}", workstationId);
        connection.Dispose();
        DeviceDisconnected?.Invoke(this, workstationId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The last desktop status of a connected workstation; false when it is not connected.
    /// </summary>
    public bool GetCanLogon(Guid workstationId)
    {
        var connection = GetConnection(workstationId);
        return connection != null && connection.IsConnected && connection.CanLogon;
    }

    /// <summary>
    /// A snapshot of the links held, including any whose link has just dropped.
    /// </summary>
    public IReadOnlyList<BleWorkstationConnection> GetConnectedDevices()
    {
        lock (_sync)
            return _connections.Values.ToList();
    }

    public BleWorkstationConnection GetConnection(Guid workstationId)
    {
        lock (_sync)
            return _connections.TryGetValue(workstationId, out var connection) ? connection : null;
    }

    public bool IsConnectedToDevice(Guid workstationId) => GetConnection(workstationId)?.IsConnected == true;

    private void OnLinkClosed(IDevice device)
    {
        if (device == null)
            return;

        Guid workstationId;
        lock (_sync)
        {
            var entry = _connections.FirstOrDefault(c => c.Value.BleDeviceId == device.Id);
            if (entry.Value == null)
                return;
            workstationId = entry.Key;
            _connections.Remove(workstationId);
        }

        _logger.LogInformation("Link to workstation {WorkstationId} closed", workstationId);
        DeviceDisconnected?.Invoke(this, workstationId);
    }
}
