using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions.Contracts;
using System;

namespace Valvavan.BLE.Mobile.Helpers
{
    /// <summary>
    /// Static helper methods for BLE advertisement parsing
    /// </summary>
    public static class BleAdvertisementHelper
    {
        /// <summary>
        /// Check if device advertises our service UUID (0xFFC0 or 0x1234)
        /// </summary>
        /// <param name="device">Bluetooth device to check</param>
        /// <param name="logger">Optional logger for debug output</param>
        /// <returns>True if device advertises our service UUID</returns>
        public static bool HasOurServiceUuid(IDevice device, ILogger logger = null)
        {
            // A null device or a device without advertisement records is treated as not ours
            // rather than throwing.
            if (device?.AdvertisementRecords == null)
                return false;

            foreach (var record in device.AdvertisementRecords)
            {
                // Type 0x03 = Complete 16-bit Service UUIDs
                if (record.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.UuidsComplete16Bit && 
                    record.Data != null)
                {
                    byte[] data = record.Data;
                    logger?.LogDebug("Checking UUID data: {Data}", BitConverter.ToString(data));
                    
                    // UUIDs are read in big-endian order from the advertisement data
                    // So 0xFFC0 is expected as [0xFF, 0xC0]
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        // An odd trailing byte cannot form a 16-bit UUID, so it is skipped instead
                        // of read past the end.
                        if (i + 1 < data.Length)
                        {
                            // Bytes [0xFF, 0xC0] give (0xFF << 8) | 0xC0 = 0xFFC0; the pair order
                            // decides which UUID matches.
                            ushort serviceUuid = (ushort)((data[i] << 8) | data[i + 1]); // Big-endian
                            logger?.LogDebug("  Checking UUID: 0x{Uuid:X4}", serviceUuid);
                            
                            // The first matching UUID in any complete 16-bit list ends the search;
                            // other UUIDs and records are not checked.
                            if (serviceUuid == 0xFFC0 || serviceUuid == 0x1234)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parse WorkstationID from advertisement Service Data.
        /// The value is: [Key(2)] + [WorkstationID(16 bytes)] + ...
        /// </summary>
        /// <param name="data">Raw advertisement packet data</param>
        /// <param name="workstationId">Parsed WorkstationID (if found)</param>
        /// <returns>True if WorkstationID was parsed successfully</returns>
        public static bool TryParseWorkstationIdFromServiceData(byte[] data, out Guid workstationId)
        {
            // Set before any return so callers see Guid.Empty whenever parsing fails.
            workstationId = Guid.Empty;
            
            // Minimum: [Key(2)] + [WorkstationID(16)] = 18 bytes
            if (data == null || data.Length < 18)
                return false;

            // WorkstationID is 16 bytes starting at index 2 (after key)
            byte[] workstationBytes = new byte[16];
            // The first two bytes are skipped as the key, and bytes after index 17 are ignored, so
            // longer payloads still parse.
            Array.Copy(data, 2, workstationBytes, 0, 16);
            
            // The Guid byte-array constructor reads its first three fields little-endian, so this
            // byte order must match the one the workstation writes.
            workstationId = new Guid(workstationBytes);
            return true;
        }

        /// <summary>
        /// Check if device is our device and its WorkstationID matches expected value
        /// </summary>
        /// <param name="device">Bluetooth device to check</param>
        /// <param name="expectedWorkstationId">Expected WorkstationID to match</param>
        /// <param name="logger">Optional logger for debug output</param>
        /// <returns>True if device is ours AND WorkstationID matches</returns>
        public static bool AdvertisementMatchesWorkstationId(IDevice device, Guid expectedWorkstationId, ILogger logger = null)
        {
            // First check if it's our device
            if (!HasOurServiceUuid(device, logger))
                return false;

            // Then check WorkstationID from Service Data
            if (device.AdvertisementRecords == null)
                return false;

            // Any one Service Data record with the expected WorkstationID is enough; records that
            // are too short or hold another ID are passed over.
            foreach (var record in device.AdvertisementRecords)
            {
                // Type 0x16 = Service Data
                if (record.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ServiceData &&
                    TryParseWorkstationIdFromServiceData(record.Data, out Guid wsId) &&
                    wsId == expectedWorkstationId)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
