/*
 * Finds and connects to the BLE peripheral advertising a given workstation id. Run subscribes to
 * discovery for its whole duration, then ConnectAsync starts a service-filtered scan whose handler
 * completes a shared TaskCompletionSource on the first matching advertisement. With a known plugin
 * device id, a direct reconnect limited to 2 seconds races that discovery and whichever finishes
 * first supplies the device. Otherwise, or if the direct attempt fails, the scan gets 10 more
 * seconds. The connected device is wrapped by BleWorkstationConnection.CreateAsync.
 */
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Threading;
using System.Threading.Tasks;
using Valvavan.BLE.Common;


namespace Valvavan.BLE.Mobile.Helpers
{
    public sealed class WorkstationConnectionProc
    {
        private readonly IBleCentralAdapter _centralAdapter;
        private readonly IBleDeviceInfo _deviceInfo;
        private readonly Guid _workstationId;
        private readonly ILogger _logger;

        /// <summary>
        /// Created per run and completed by the discovery handler; reset to null once consumed and
        /// in ConnectAsync's finally, so advertisements arriving outside a run are dropped;
        /// overlapping Run calls on one instance would share it.
        /// </summary>
        private TaskCompletionSource<IDevice> _deviceTcs;

        /// <summary>
        /// Used by both the scan-found and the known-device connect paths.
        /// </summary>
        public static readonly ConnectParameters DefaultConnectParameters =
            new ConnectParameters(autoConnect: false, forceBleTransport: true, ConnectionParameterSet.None);

        public WorkstationConnectionProc(
            Guid workstationId,
            IBleCentralAdapter centralAdapter,
            IBleDeviceInfo deviceInfo,
            ILogger logger)
        {
            _workstationId = workstationId;
            _centralAdapter = centralAdapter;
            _deviceInfo = deviceInfo;
            _logger = logger;
        }

        public async Task<BleWorkstationConnection> Run(Guid? knownBlePluginDeviceId = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Subscribed before scanning starts so no matching advertisement is missed;
                // removed in finally even on failure or cancellation.
                _centralAdapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                return await ConnectAsync(knownBlePluginDeviceId, cancellationToken);
            }
            finally
            {
                _centralAdapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            }
        }

        /// <summary>
        /// Runs for every advertisement during the scan; only the first match for this workstation
        /// completes the wait.
        /// </summary>
        private void Adapter_DeviceDiscovered(object sender, IDevice device)
        {
            if (!BleAdvertisementHelper.AdvertisementMatchesWorkstationId(device, _workstationId, _logger))
                return;

            // Read into a local so a concurrent reset of the field between the check and the use
            // cannot cause a null reference.
            var tcs = _deviceTcs;
            if (tcs == null)
                return;

            // Log device info
            string macAddress = _deviceInfo.GetDeviceAddress(device);
            string addressType = _deviceInfo.GetDeviceAddressType(device);
            _logger.LogInformation("Found target PC for connection: {WorkstationId}", _workstationId);
            _logger.LogInformation("Found our device: {DeviceName} ({DeviceId})", device.Name ?? "Unknown", device.Id);
            _logger.LogInformation("  MAC Address: {MacAddress}", macAddress);
            _logger.LogInformation("  Address Type: {AddressType}", addressType);
            _logger.LogInformation("  RSSI: {Rssi}", device.Rssi);
            _logger.LogInformation("  State: {State}", device.State);

            // TrySetResult makes later matches no-ops, so the first matching device wins.
            tcs.TrySetResult(device);
        }

        /// <summary>
        /// Returns a connected workstation connection, or throws DeviceNotFoundException,
        /// OperationCanceledException or InvalidOperationException.
        /// </summary>
        private async Task<BleWorkstationConnection> ConnectAsync(
            Guid? knownBlePluginDeviceId,
            CancellationToken cancellationToken)
        {
            _logger.LogInformation("Starting connection to device {WorkstationId}...", _workstationId);

            // Created before the scan starts so the handler has something to complete.
            _deviceTcs = new TaskCompletionSource<IDevice>();

            var filter = CreateValvavanServiceScanFilter();
            _logger.LogInformation("Starting filtered scan for connection (Valvavan service UUIDs)");
            // Not awaited, so scanning continues alongside the waits below until
            // StopScanningSafeAsync runs.
            _centralAdapter.StartScanningForDevicesAsync(filter, cancellationToken);

            try
            {
                if (knownBlePluginDeviceId.HasValue)
                {
                    // Cancelled only if discovery wins, ending the direct attempt; linked with the
                    // caller's token so either can stop it.
                    using var knownRaceLossCts = new CancellationTokenSource();
                    using var knownAttemptToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, knownRaceLossCts.Token);

                    // The caller's token is passed separately so the attempt can rethrow a real
                    // cancellation but return null on a timeout or a lost race.
                    var knownTask = RunKnownDeviceAttemptAsync(knownBlePluginDeviceId, cancellationToken, knownAttemptToken.Token);

                    var first = await Task.WhenAny(knownTask, _deviceTcs.Task);
                    if (ReferenceEquals(first, _deviceTcs.Task))
                    {
                        // The losing attempt is cancelled and awaited so its connect call does not
                        // outlive this run.
                        knownRaceLossCts.Cancel();
                        await knownTask;
                        var disc = await _deviceTcs.Task;
                        _deviceTcs = null;
                        await StopScanningSafeAsync();
                        return await ConnectDiscoveredAndCreateAsync(disc);
                    }

                    var fromKnown = await knownTask;
                    // A null or unconnected result falls through to the scan wait, which still has
                    // its full 10 seconds; for example, a 2-second timeout leads to up to 12
                    // seconds in total.
                    if (fromKnown != null && fromKnown.State == DeviceState.Connected)
                    {
                        _deviceTcs = null;
                        await StopScanningSafeAsync();
                        return await BleWorkstationConnection.CreateAsync(fromKnown, _deviceInfo, _centralAdapter, _workstationId, _logger);
                    }
                }

                return await WaitDiscoverAndConnectAsync(cancellationToken);
            }
            finally
            {
                _deviceTcs = null;
            }
        }

        /// <summary>
        /// Returns a connected device or null; null means skip to the scan path.
        /// </summary>
        private async Task<IDevice> RunKnownDeviceAttemptAsync(
            Guid? knownBlePluginDeviceId,
            CancellationToken userCancellationToken,
            CancellationToken connectAttemptToken)
        {
            if (!knownBlePluginDeviceId.HasValue)
                return null;

            try
            {
                using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(connectAttemptToken);
                // The 2-second limit applies on top of race-loss or caller cancellation arriving
                // through the linked token.
                timeoutCts.CancelAfter(TimeSpan.FromSeconds(2));

                _logger.LogInformation(
                    "Trying ConnectToKnownDeviceAsync for plugin device {BleDeviceId}, workstation {WorkstationId}",
                    knownBlePluginDeviceId.Value, _workstationId);

                var device = await _centralAdapter.ConnectToKnownDeviceAsync(
                    knownBlePluginDeviceId.Value,
                    DefaultConnectParameters,
                    timeoutCts.Token);

                if (device.State != DeviceState.Connected)
                    return null;

                _logger.LogInformation(
                    "ConnectToKnownDeviceAsync succeeded for plugin device {BleDeviceId}, workstation {WorkstationId}",
                    knownBlePluginDeviceId.Value, _workstationId);
                return device;
            }
            catch (OperationCanceledException)
            {
                // Caller cancellation propagates; a timeout or a lost race returns null.
                if (userCancellationToken.IsCancellationRequested)
                    throw;
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ConnectToKnownDeviceAsync failed; using scan fallback");
                return null;
            }
        }

        private async Task<BleWorkstationConnection> WaitDiscoverAndConnectAsync(CancellationToken cancellationToken)
        {
            // The delay is bound to the caller's token, so cancellation completes timeoutTask
            // early and the check below throws OperationCanceledException rather than
            // DeviceNotFoundException.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            var completedTask = await Task.WhenAny(_deviceTcs.Task, timeoutTask);

            if (completedTask == timeoutTask)
            {
                await StopScanningSafeAsync();
                cancellationToken.ThrowIfCancellationRequested();
                throw new DeviceNotFoundException($"Target device not found after {10} seconds of scanning");
            }

            // Already completed here; awaiting it only extracts the device.
            var device = await _deviceTcs.Task;
            // Cleared before stopping the scan so late advertisements are ignored.
            _deviceTcs = null;
            await StopScanningSafeAsync();
            return await ConnectDiscoveredAndCreateAsync(device);
        }

        private async Task<BleWorkstationConnection> ConnectDiscoveredAndCreateAsync(IDevice device)
        {
            _logger.LogInformation("Connecting to device: {DeviceName}", device.Name ?? "Unknown");
            // No token is passed, so this connect cannot be cancelled by the caller.
            await _centralAdapter.ConnectToDeviceAsync(device, DefaultConnectParameters);

            // The result is read from the device's State after the call; any state other than
            // Connected throws.
            if (device.State != DeviceState.Connected)
                throw new InvalidOperationException($"Failed to connect. State: {device.State}");

            _logger.LogInformation("Successfully connected to device: {DeviceName}", device.Name ?? "Unknown");
            return await BleWorkstationConnection.CreateAsync(device, _deviceInfo, _centralAdapter, _workstationId, _logger);
        }

        /// <summary>
        /// Failures are logged and swallowed so a stop error cannot replace the connection result
        /// or the not-found exception.
        /// </summary>
        private async Task StopScanningSafeAsync()
        {
            try
            {
                await _centralAdapter.StopScanningForDevicesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to stop scanning");
            }
        }

        /// <summary>
        /// Matches either the base service UUID or one generated from 0x1234; the workstation id is
        /// checked afterwards in the discovery handler.
        /// </summary>
        private static ScanFilterOptions CreateValvavanServiceScanFilter()
        {
            return new ScanFilterOptions
            {
                ServiceUuids = new[] { BleDefines.ServiceUuid, BleDefines.GenerateServiceUuid(0x1234) }
            };
        }
    }
}
