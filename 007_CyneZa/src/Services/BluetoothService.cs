/*
 * Finds, connects to and writes to one Bluetooth LE peripheral. InitializeAsync checks permission
 * and adapter state. ConnectToDeviceAsync stores the wanted device ID, starts a scan and polls
 * _targetDevice, which the DeviceDiscovered handler fills in. The handler needs a device that
 * advertises the 16-bit UUID 0x1234 in its UUID list and carries service data whose next 16 bytes
 * form that ID. After connecting, a background loop reads RSSI about once a second and reports it
 * through SendDataAsync. SendDataAsync writes UTF-8 text to a fixed characteristic under a
 * semaphore, so that loop and other callers never write at the same time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions;
using System.Text;
using Microsoft.Maui.ApplicationModel;
using System.Threading;

namespace CyneZa.Services;

public class BluetoothService
{
    private readonly IBluetoothLE _bluetoothLE;
    private readonly IAdapter _adapter;
    private IDevice? _connectedDevice;
    /// <summary>
    /// The discovery handler compares this ID against the GUID in advertised service data.
    /// ConnectToDeviceAsync overwrites it with its argument, so this initial value only matters for
    /// discoveries before the first connect call.
    /// </summary>
    private Guid _targetDeviceId = Guid.Parse("438c089b-d48c-4c51-8e72-8213dd69da8a");
    private const int SCAN_TIMEOUT_SECONDS = 15;
    /// <summary>
    /// Used both as the pause between RSSI reports and as the settle time after connecting.
    /// </summary>
    private const int RSSI_UPDATE_INTERVAL_MS = 1000;
    /// <summary>
    /// Set by StopRssiTracking and cleared by StartRssiTracking; the tracking loop checks it once
    /// per pass.
    /// </summary>
    private bool _isStoppedRssi = false;
    /// <summary>
    /// Written by the discovery handler and read by the polling loop in ConnectToDeviceAsync. It is
    /// cleared before each scan and again when the attempt ends, so a stale match is never reused.
    /// </summary>
    private IDevice? _targetDevice;

    private readonly ILogger<BluetoothService> _log;
    /// <summary>
    /// Single slot: at most one SendDataAsync body runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _sendSemaphore = new(1, 1);

    public BluetoothService(ILogger<BluetoothService> log)
    {
        // The discovery handler is attached once, for the lifetime of this instance, and runs for
        // every device reported while a scan is active.
        _bluetoothLE = CrossBluetoothLE.Current;
        _adapter = CrossBluetoothLE.Current.Adapter;
        _log = log;

        // Subscribe to device discovery events
        _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
    }

    /// <summary>
    /// Returns true when any complete 16-bit UUID list in the advertisement contains 0x1234 in
    /// either byte order; the first match ends the search.
    /// </summary>
    private bool HasOurServiceUuid(IDevice device)
    {
        if (device.AdvertisementRecords == null)
        {
            return false;
        }

        foreach (var record in device.AdvertisementRecords)
        {
            // Complete list of 16-bit service UUIDs - AD Type 0x03
            if (record.Type == AdvertisementRecordType.UuidsComplete16Bit)
            {
                // The data is a list of 16-bit UUIDs, 2 bytes each
                var data = record.Data;
                if (data != null)
                {
                    _log.LogInformation($"Checking UUID data: {BitConverter.ToString(data)}");
                    
                    // Check each UUID in the data
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        // Guards an odd trailing byte: with 5 bytes, the pairs at 0 and 2 are read
                        // and the lone byte at 4 is skipped.
                        if (i + 1 < data.Length)
                        {
                            // Bytes are little-endian, so data [0x34, 0x12] gives (0x12 << 8) |
                            // 0x34 = 0x1234. Also accepting 0x3412 matches the reversed pair
                            // [0x12, 0x34].
                            var uuid = (ushort)((data[i + 1] << 8) | data[i]);
                            _log.LogInformation($"  Checking UUID: 0x{uuid:X4}");
                            
                            // Check if this is our service UUID (0x1234 or 0x3412)
                            if (uuid == 0x1234 || uuid == 0x3412)
                            {
                                _log.LogInformation("  Found our UUID!");
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only devices that pass HasOurServiceUuid are examined further. A match needs a ServiceData
    /// record of at least 18 bytes whose bytes 2 to 17 equal _targetDeviceId; any extra bytes are
    /// ignored. On a match it publishes the device for ConnectToDeviceAsync to pick up and stops
    /// the scan.
    /// </summary>
    private async void Adapter_DeviceDiscovered(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
    {
        var device = e.Device;
        var macAddress = "Unknown";
        var addressType = "Unknown";
        
        // The native identifier is gathered only for logging and plays no part in matching.
        if (device.NativeDevice != null)
        {
            // For iOS, we need to handle the CBPeripheral type
            var peripheral = device.NativeDevice as CoreBluetooth.CBPeripheral;
            // Get the UUID which is used as identifier in iOS
            macAddress = peripheral?.Identifier.ToString() ?? "Unknown";
            addressType = "Unknown (iOS)";
        }
        
        // Check if this is our device by looking at the advertisement data
        if (!HasOurServiceUuid(device))
        {
            return; // Not our device, ignore
        }
        
        _log.LogInformation($"Found our device: {device.Name ?? "Unknown"} ({device.Id})");
        _log.LogInformation($"  MAC Address: {macAddress}");
        _log.LogInformation($"  Address Type: {addressType}");
        _log.LogInformation($"  RSSI: {device.Rssi}");
        _log.LogInformation($"  State: {device.State}");
        
        // Log advertisement data for debugging
        if (device.AdvertisementRecords != null)
        {
            foreach (var record in device.AdvertisementRecords)
            {
                _log.LogInformation($"  Advertisement Record - Type: {record.Type}");
                _log.LogInformation($"    Data: {BitConverter.ToString(record.Data)}");
                
                // Service Data - AD Type 0x16 (22)
                if (record.Type == AdvertisementRecordType.ServiceData)
                {
                    // Service Data contains the 16-bit service UUID in the first 2 bytes
                    var data = record.Data;
                    if (data != null && data.Length >= 18) // At least 2 bytes for UUID + 16 bytes for our GUID
                    {
                        // The first two bytes are read little-endian as the service UUID but are
                        // only logged; the record is checked whatever UUID it carries.
                        var uuid = (ushort)((data[1] << 8) | data[0]);
                        _log.LogInformation($"  Found service data for UUID: 0x{uuid:X4}");
                        
                        // Skip the 2-byte UUID and take the next 16 bytes as our GUID
                        var deviceIdBytes = data.Skip(2).Take(16).ToArray();
                        // Guid(byte[]) reads its first three fields little-endian, so the 16
                        // advertised bytes compare equal to _targetDeviceId only when they follow
                        // .NET's Guid byte layout.
                        var deviceId = new Guid(deviceIdBytes);
                        
                        // Compare with the target device ID
                        bool match = deviceId == _targetDeviceId;
                       
                        if (match)
                        {
                            _log.LogInformation("Found target PC!");
                            // The polling loop in ConnectToDeviceAsync watches this field to learn
                            // that the device was found.
                            _targetDevice = device;
                            await _adapter.StopScanningForDevicesAsync();
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Permission is checked and, if needed, requested on the main thread because the request can
    /// show system UI. Adapter availability and power state are checked after that. It never
    /// returns false: every failure, including its own throws, is rethrown as an Exception whose
    /// message starts with "Failed to initialize Bluetooth:".
    /// </summary>
    public async Task<bool> InitializeAsync()
    {
        try
        {
            // Request Bluetooth permissions on main thread
            var status = await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Bluetooth>();
                }
                return status;
            });

            if (status != PermissionStatus.Granted)
            {
                throw new Exception("Bluetooth permission not granted");
            }

            // Check if Bluetooth is available
            if (!_bluetoothLE.IsAvailable)
            {
                throw new Exception("Bluetooth is not available on this device");
            }

            // Check if Bluetooth is enabled
            if (!_bluetoothLE.IsOn)
            {
                throw new Exception("Bluetooth is not enabled");
            }

            return true;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to initialize Bluetooth: {ex.Message}");
        }
    }

    /// <summary>
    /// Drops any current connection, then scans for up to SCAN_TIMEOUT_SECONDS for the device whose
    /// advertised ID is deviceId. It connects, checks the state after a one-second pause and starts
    /// RSSI tracking. On any failure it disconnects what it connected and rethrows a wrapped
    /// Exception. In every case the finally block stops scanning and clears _targetDevice.
    /// </summary>
    public async Task<bool> ConnectToDeviceAsync(Guid deviceId)
    {
        try
        {
            // Clean up any existing connection
            if (_connectedDevice != null)
            {
                try
                {
                    await _adapter.DisconnectDeviceAsync(_connectedDevice);
                    _connectedDevice.Dispose();
                    _connectedDevice = null;
                    await Task.Delay(500); // Wait for cleanup
                }
                catch (Exception ex)
                {
                    _log.LogError($"Warning: Failed to disconnect previous device: {ex.Message}");
                    // Continue anyway as we might be able to connect to the new device
                }
            }

            _log.LogInformation("Starting scan for device with our service UUID...");
            
            _targetDeviceId = deviceId;
            // Cleared so that a device matched by an earlier scan cannot satisfy this wait.
            _targetDevice = null; // Reset target device
            
            await _adapter.StartScanningForDevicesAsync();

            // Wait for the device to be discovered or timeout
            var foundDevice = await Task.Run(async () =>
            {
                // Polls every 100 ms; with the 15-second limit that is about 150 checks before
                // giving up with null.
                var startTime = DateTime.Now;
                
                while ((DateTime.Now - startTime).TotalSeconds < SCAN_TIMEOUT_SECONDS)
                {
                    if (_targetDevice != null)
                    {
                        _log.LogInformation($"Found target device: {_targetDevice.Name ?? "Unknown"} ({_targetDevice.Id})");
                        return _targetDevice;
                    }
                    
                    await Task.Delay(100);
                }
                
                return null;
            });

            if (foundDevice == null)
            {
                // Caught by the catch below and rethrown as a plain Exception, so callers see a
                // message starting with "Failed to connect to device: Target device not found".
                throw new NullReferenceException($"Target device not found after {SCAN_TIMEOUT_SECONDS} seconds of scanning");
            }

            _log.LogInformation($"Connecting to device: {foundDevice.Name ?? "Unknown"}");
            await _adapter.ConnectToDeviceAsync(foundDevice);
            _connectedDevice = foundDevice;

            // Wait for connection to stabilize
            await Task.Delay(RSSI_UPDATE_INTERVAL_MS);

            // The state is read once, after the wait that reuses RSSI_UPDATE_INTERVAL_MS; any
            // state other than Connected leads to cleanup.
            if (_connectedDevice.State != DeviceState.Connected)
            {
                throw new Exception($"Failed to connect to device. Current state: {_connectedDevice.State}");
            }

            // StartRssiTracking, called next, throws unless _connectedDevice is set and connected,
            // which the check above confirmed.
            _log.LogInformation($"Successfully connected to device: {foundDevice.Name ?? "Unknown"}");

            // Start RSSI tracking
            StartRssiTracking();

            return true;
        }
        catch (Exception ex)
        {
            // Clean up on error
            try
            {
                if (_connectedDevice != null)
                {
                    await _adapter.DisconnectDeviceAsync(_connectedDevice);
                    _connectedDevice.Dispose();
                    _connectedDevice = null;
                }
            }
            catch (Exception cleanupEx)
            {
                _log.LogError($"Warning: Failed to cleanup device: {cleanupEx.Message}");
            }

            throw new Exception($"Failed to connect to device: {ex.Message}");
        }
        finally
        {
            try
            {
                await _adapter.StopScanningForDevicesAsync();
            }
            catch (Exception ex)
            {
                _log.LogError($"Warning: Failed to stop scanning: {ex.Message}");
            }
            
            // Cleared after each attempt so the next call starts with no found device.
            _targetDevice = null;
        }
    }

    /// <summary>
    /// Sends data as UTF-8 bytes to CharacteristicUuid of ServiceUuid on the connected device,
    /// looking up the service and characteristic on every call. The wait happens before the try, so
    /// the finally only releases a slot this call holds. Any failure, including not being
    /// connected, becomes an Exception whose message starts with "Failed to send data:".
    /// </summary>
    public async Task<bool> SendDataAsync(string data)
    {
        await _sendSemaphore.WaitAsync();
        try
        {
            if (_connectedDevice == null || _connectedDevice.State != DeviceState.Connected)
            {
                throw new Exception("Not connected to a device");
            }

            // Discover services
            var service = await _connectedDevice.GetServiceAsync(ServiceUuid);
            if (service == null)
            {
                throw new Exception("Required service not found");
            }

            // Discover characteristics
            var characteristic = await service.GetCharacteristicAsync(CharacteristicUuid);
            if (characteristic == null)
            {
                throw new Exception("Required characteristic not found");
            }

            // Write data to characteristic
            var bytes = Encoding.UTF8.GetBytes(data);
            await characteristic.WriteAsync(bytes);

            _log.LogInformation($"Data sent: {data}");
            return true;
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to send data: {ex.Message}");
        }
        finally
        {
            _sendSemaphore.Release();
        }
    }

    /// <summary>
    /// Acts only when the device reports Connected. Otherwise nothing is done and _connectedDevice
    /// keeps its value. Errors are rethrown wrapped.
    /// </summary>
    public async Task DisconnectAsync()
    {
        try
        {
            if (_connectedDevice != null && _connectedDevice.State == DeviceState.Connected)
            {
                await _adapter.DisconnectDeviceAsync(_connectedDevice);
                _connectedDevice.Dispose();
                _connectedDevice = null;
                _log.LogInformation("Device disconnected");
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to disconnect: {ex.Message}");
        }
    }

    /// <summary>
    /// Clears the stop flag, requires a connected device, then starts a loop on the thread pool
    /// that nobody awaits. Each pass refreshes RSSI and sends it as text such as "RSSI:-60"; a
    /// failed pass is logged and retried after the same delay.
    /// </summary>
    public void StartRssiTracking()
    {
        _isStoppedRssi = false;

        if (_connectedDevice == null || _connectedDevice.State != DeviceState.Connected)
        {
            throw new Exception("Not connected to a device");
        }

        _ = Task.Run(async () =>
        {
            // The conditions are rechecked on every pass, so the loop ends once the device is
            // disconnected or released, or once StopRssiTracking sets the flag.
            while (_connectedDevice is not null && _connectedDevice.State == DeviceState.Connected && !_isStoppedRssi)
            {
                try
                {
                    await _connectedDevice.UpdateRssiAsync();
                    var rssi = _connectedDevice.Rssi;
                    _log.LogInformation($"Current RSSI: {rssi}");
                    await SendDataAsync($"RSSI:{rssi}");
                    await Task.Delay(RSSI_UPDATE_INTERVAL_MS);
                }
                catch (Exception ex)
                {
                    _log.LogError($"Error updating RSSI: {ex.Message}");
                    await Task.Delay(RSSI_UPDATE_INTERVAL_MS);
                }
            }
            _log.LogInformation("RSSI tracking stopped as device is no longer connected.");
        });
    }

    /// <summary>
    /// Only sets the flag, so a pass already under way finishes and may still send one more value
    /// before the loop sees it.
    /// </summary>
    public void StopRssiTracking()
    {
        _log.LogInformation("Stopped RSSI tracking");
        _isStoppedRssi = true;
    }

    // UUIDs for service and characteristic
    private static Guid ServiceUuid = Guid.Parse("00001234-0000-1000-8000-00805F9B34FB");
    /// <summary>
    /// These are the service and characteristic that SendDataAsync writes to.
    /// </summary>
    private static Guid CharacteristicUuid = Guid.Parse("00001235-0000-1000-8000-00805F9B34FB");
}
