/*
 * Waits for a matching BLE device to be handed in from outside through CompleteWithDevice, then
 * connects to it through the adapter and builds a BleWorkstationConnection from it. ConnectAsync
 * holds a static semaphore, so only one connection attempt runs at a time across all instances.
 * The handoff only lands while ConnectAsync is waiting, because the completion source is created
 * there and cleared afterwards.
 */
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Exceptions;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Microsoft.Extensions.Logging;

namespace Valvavan.BLE.Mobile;

public sealed class WorkstationConnection
{
    private readonly Guid _workstationId;
    private readonly IAdapter _adapter;
    private readonly ILogger _logger;
    /// <summary>
    /// Shared by every instance, so a second caller of ConnectAsync waits here until the first
    /// finishes.
    /// </summary>
    private static readonly SemaphoreSlim s_connectSemaphore = new(1, 1);
    private TaskCompletionSource<IDevice> _deviceTcs;
    private bool _semaphoreTaken;


    public Guid WorkstationId => _workstationId;

    public WorkstationConnection(Guid workstationId, IAdapter adapter, ILogger logger)
    {
        _workstationId = workstationId;
        _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void CompleteWithDevice(IDevice device)
    {
        // With no pending connect the source is null, and TrySetResult ignores a second device, so
        // both calls do nothing.
        _deviceTcs?.TrySetResult(device);
    }

    public async Task<BleWorkstationConnection> ConnectAsync(CancellationToken cancellationToken = default)
    {
        await s_connectSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        _semaphoreTaken = true;

        try
        {
            _logger.LogInformation("Starting connection to device {WorkstationId}...", _workstationId);

            _deviceTcs = new TaskCompletionSource<IDevice>();

            var scanTimeoutSec = 15;
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(scanTimeoutSec), cancellationToken);

            var completedTask = await Task.WhenAny(_deviceTcs.Task, timeoutTask).ConfigureAwait(false);

            // A canceled token also ends the delay, so the cancel check comes first and raises
            // OperationCanceledException instead of not-found.
            if (completedTask == timeoutTask)
            {
                cancellationToken.ThrowIfCancellationRequested();
                _deviceTcs.TrySetException(new DeviceNotFoundException($"Target device not found after {scanTimeoutSec} seconds of scanning"));
                await _deviceTcs.Task.ConfigureAwait(false);

                throw new DeviceNotFoundException($"Target device not found after {scanTimeoutSec} seconds of scanning");
            }

            var device = await _deviceTcs.Task.ConfigureAwait(false);
            _deviceTcs = null;

            _logger.LogInformation("Connecting to device: {DeviceName}", device.Name ?? "Unknown");

            var connectParams = new ConnectParameters(
                false,
                true);

            // The caller's token is not passed, so a started connect is not cut short by
            // cancellation.
            await _adapter.ConnectToDeviceAsync(device, connectParams, CancellationToken.None).ConfigureAwait(false);

            if (device.State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"Failed to connect. State: {device.State}");
            }

            _logger.LogInformation("Successfully connected to device: {DeviceName}", device.Name ?? "Unknown");

            return await BleWorkstationConnection.CreateAsync(device, _adapter, _workstationId, _logger).ConfigureAwait(false);
        }
        finally
        {
            _deviceTcs = null;
            // The flag makes sure a release only follows a successful WaitAsync.
            if (_semaphoreTaken)
            {
                s_connectSemaphore.Release();
                _semaphoreTaken = false;
            }
        }
    }

}
