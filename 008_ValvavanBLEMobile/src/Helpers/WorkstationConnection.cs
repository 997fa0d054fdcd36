/*
 * Connects to one BLE workstation identified by a GUID. ConnectAsync subscribes
 * Adapter_DeviceDiscovered to the adapter and waits up to 15 seconds. The handler keeps a device
 * only if it advertises one of two 16-bit service UUIDs and carries service data whose bytes after
 * a 2-byte prefix form the target GUID. The first match completes _deviceTcs. ConnectAsync then
 * connects and wraps the device in a BleWorkstationConnection. A static semaphore lets only one
 * connection attempt run at a time across all instances.
 */
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Helpers
{
    public sealed class WorkstationConnection
    {
        public Guid WorkstationId => _workstationId;
        
        readonly IBleDeviceInfo _deviceInfo;
        /// <summary>
        /// Static, so it serializes connection attempts process-wide rather than per workstation,
        /// with a single slot.
        /// </summary>
        static readonly SemaphoreSlim s_connectSemaphore = new SemaphoreSlim(1, 1);

        readonly Guid _workstationId;
        readonly IAdapter _adapter;
        readonly ILogger _logger;
        /// <summary>
        /// Non-null only while ConnectAsync is waiting; the discovery handler ignores matches when
        /// it is null, so events arriving after cleanup do nothing.
        /// </summary>
        TaskCompletionSource<IDevice> _deviceTcs;
        /// <summary>
        /// Set only after WaitAsync succeeds, so a cancelled wait never releases a slot it did not
        /// take.
        /// </summary>
        bool _semaphoreTaken;
        /// <summary>
        /// Holds the last successful result of ConnectAsync.
        /// </summary>
        BleWorkstationConnection _connection;

        public WorkstationConnection(Guid workstationId, IAdapter adapter, IBleDeviceInfo deviceInfo, ILogger logger)
        {
            _workstationId = workstationId;
            _adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceInfo = deviceInfo;
		}

        void Adapter_DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            var device = e.Device;
            var macAddress = _deviceInfo.GetDeviceAddress(device);
            var addressType = _deviceInfo.GetDeviceAddressType(device);
            
            // The cheap UUID check runs first, so most unrelated advertisers are dropped before
            // their service data is parsed.
            if(!HasOurServiceUuid(device))
            {
                return;
            }
            
            if (device.AdvertisementRecords == null)
            {
                return;
            }
            
            // Look for service data carrying the workstation GUID
            foreach (var record in device.AdvertisementRecords)
            {
                _logger.LogDebug("  Advertisement Record - Type: {RecordType}", record.Type);
                _logger.LogDebug("    Data: {Data}", BitConverter.ToString(record.Data));
				
                // Needs 18 bytes, a 2-byte prefix plus 16 GUID bytes; shorter records are skipped
                // rather than risking an out-of-range copy.
                if (record.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ServiceData && 
                    record.Data is not null && 
                    record.Data.Length >= 16 + 2)
                {
                    // Extract the GUID from offset 2 (skip the 16-bit service UUID)
                    var uuidBytes = new byte[16];
                    Array.Copy(record.Data, 2, uuidBytes, 0, 16);
                    // The byte-array Guid constructor reads the first three fields little-endian,
                    // so the advertised bytes must be in that layout to compare equal to
                    // _workstationId.
                    var extractedGuid = new Guid(uuidBytes);
                    
                    if (extractedGuid == _workstationId && _deviceTcs != null)
                    {
                        _logger.LogInformation("Found target PC for connection: {WorkstationId}", extractedGuid);
                        _logger.LogInformation("Found our device: {DeviceName} ({DeviceId})", device.Name ?? "Unknown", device.Id);
                        _logger.LogInformation("  MAC Address: {MacAddress}", macAddress);
                        _logger.LogInformation("  Address Type: {AddressType}", addressType);
                        _logger.LogInformation("  RSSI: {Rssi}", device.Rssi);
                        _logger.LogInformation("  State: {State}", device.State);
                        
                        // TrySetResult lets only the first matching advertisement win; later
                        // matches from repeated advertising are no-ops instead of throwing.
                        _deviceTcs?.TrySetResult(device);
                    }
                }
            }
		}

		private bool HasOurServiceUuid(IDevice device)
        {
            if (device.AdvertisementRecords == null)
                return false;
            
            foreach (var record in device.AdvertisementRecords)
            {
                if (record.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.UuidsComplete16Bit && 
                    record.Data != null)
                {
                    var data = record.Data;
                    _logger.LogDebug("Checking UUID data: {Data}", BitConverter.ToString(data));
                    
                    // Walks the list two bytes at a time; an odd trailing byte is skipped by the
                    // bounds check below.
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        if (i + 1 < data.Length)
                        {
                            // Combines each pair high byte first, for example bytes 12 34 give
                            // 0x1234 and FF C8 give 0xFFC8.
                            var uuid16 = (ushort)((data[i] << 8) | data[i + 1]);
                            _logger.LogDebug("  Checking UUID: 0x{Uuid:X4}", uuid16);
                            
                            // Check for our new GATT service UUID: 0000FFC8-0000-1000-8000-00805F9B34FB
                            if (uuid16 == 0xFFC8)  // New GATT service UUID
                            {
                                _logger.LogDebug("  Found our UUID!");
                                return true;
                            }
                            else if (uuid16 == 0x1234)  // Also check for old service UUID
                            {
                                _logger.LogDebug("  Found old UUID!");
                                return true;
                            }
                        }
                    }
                }
            }
            
            return false;
        }

        public async Task<BleWorkstationConnection> ConnectAsync(CancellationToken cancellationToken = default)
        {
            // Cancellation while waiting here throws before the try block, so the finally does not
            // run and nothing is released.
            await s_connectSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            _semaphoreTaken = true;
            try
            {
                _logger.LogInformation("Starting connection to device {WorkstationId}...", _workstationId);

                // Wait for the device with matching GUID to be discovered
                _deviceTcs = new TaskCompletionSource<IDevice>();
                // Removing before adding keeps the handler from being attached twice if an earlier
                // attempt left it subscribed.
                _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                
                // Scan timeout
                const int totalTimeoutSeconds = 15;
				
				// The delay shares the caller's token, so cancellation also completes this task
				// and takes the timeout branch.
				var timeoutTask = Task.Delay(TimeSpan.FromSeconds(totalTimeoutSeconds), cancellationToken);
                
                // WhenAny returns whichever finishes first, either the discovery result or the
                // timeout or cancellation.
                if (await Task.WhenAny(_deviceTcs.Task, timeoutTask).ConfigureAwait(false) == timeoutTask)
                {
                    // Separates caller cancellation from a real timeout, so cancellation surfaces
                    // as OperationCanceledException.
                    cancellationToken.ThrowIfCancellationRequested();
                    // If the handler resolved the source in the meantime, TrySetException fails
                    // and the await returns normally, so the explicit throw below still reports
                    // not found.
                    _deviceTcs.TrySetException(new DeviceNotFoundException($"Target device not found after {totalTimeoutSeconds} seconds of scanning"));
                    await _deviceTcs.Task.ConfigureAwait(false);
                    throw new DeviceNotFoundException($"Target device not found after {totalTimeoutSeconds} seconds of scanning");
                }

                IDevice device = await _deviceTcs.Task.ConfigureAwait(false);
                _deviceTcs = null;
                
                _logger.LogInformation("Connecting to device: {DeviceName}", device.Name ?? "Unknown");
                var connectParameters = new ConnectParameters(
                    autoConnect: false,      // Don't use autoConnect since we already know the device
                    forceBleTransport: true,  // Force BLE transport for better GATT performance
                    connectionParameterSet: ConnectionParameterSet.None
                    );
				// Connect to the device
				await _adapter.ConnectToDeviceAsync(device, connectParameters).ConfigureAwait(false);
                
                // The state is checked after the call so a connect that returns without reaching
                // Connected is reported with its actual state.
                if (device.State != DeviceState.Connected)
                {
                    throw new InvalidOperationException($"Failed to connect. State: {device.State}");
                }
                
                _logger.LogInformation("Successfully connected to device: {DeviceName}", device.Name ?? "Unknown");
                // The connection is built only after the link is confirmed, and it is stored
                // before returning.
                var connection = await BleWorkstationConnection.CreateAsync(device, _adapter, _workstationId, _logger).ConfigureAwait(false);
                _connection = connection;
                return connection;
            }
            finally
            {
                // Clean up
                _deviceTcs = null;
                // Runs on success, timeout, failure and cancellation, so no handler outlives the
                // attempt and the next caller can take the semaphore.
                _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                if (_semaphoreTaken)
                {
                    s_connectSemaphore.Release();
                    _semaphoreTaken = false;
                }
			}
        }
	}
}
