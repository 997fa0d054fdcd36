using Microsoft.Extensions.Logging;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Linq;
using Valvavan.BLE.Common;

namespace Valvavan.BLE.Mobile.Helpers
{
    /// <summary>
    /// Recognises our devices by their 16-bit service UUIDs and reads a workstation Guid from their
    /// service data.
    /// </summary>
    public static class BleAdvertisementHelper
    {
        /// <summary>
        /// Check if device is ours
        /// </summary>
        /// <param name="device">Checking device</param>
        /// <param name="logger">Logger</param>
        /// <returns>Is device ours or not</returns>
        public static bool HasOurServiceUuid(IDevice device, ILogger logger = null)
        {
            // A null device or missing records both count as not ours, so callers need no null
            // check first.
            if (device?.AdvertisementRecords == null)
                return false;

            // Only the complete 16-bit UUID list is examined. Incomplete lists and 128-bit lists
            // never match.
            foreach (var record in device.AdvertisementRecords)
            {
                if (record.Type == AdvertisementRecordType.UuidsComplete16Bit && record.Data != null)
                {
                    var data = record.Data;

                    logger?.LogDebug("Checking UUID data: {Data}", BitConverter.ToString(data));

                    // Check for UUIDs 0xFFC8 (65480) and 0x1234 (4660)
                    for (int i = 0; i + 1 < data.Length; i += 2)
                    {
                        // Each pair is read high byte first, so bytes FF C8 give 0xFFC8. A
                        // trailing odd byte is skipped.
                        ushort uuid = (ushort)((data[i] << 8) | data[i + 1]);
                        logger?.LogDebug("  Checking UUID: 0x{Uuid:X4}", uuid);

                        if (uuid == BleDefines.ServiceId || uuid == BleDefines.OldServiceId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if device is ours with specific workstation id
        /// </summary>
        /// <param name="device">Checking device</param>
        /// <param name="logger">Logger</param>
        /// <returns>Is device ours or not</returns>
        public static bool AdvertisementMatchesWorkstationId(IDevice device, Guid expectedWorkstationId, ILogger? logger = null)
        {
            // First check if it's our device
            if (!HasOurServiceUuid(device, logger))
                return false;

            if (device.AdvertisementRecords == null)
                return false;

            foreach (var record in device.AdvertisementRecords)
            {
                // Any one service data record carrying the expected Guid is enough. Records that
                // fail to parse are skipped.
                if (record.Type == AdvertisementRecordType.ServiceData
                    && TryParseWorkstationIdFromServiceData(record.Data, out Guid workstationId)
                    && workstationId == expectedWorkstationId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Try to parse workstation ID from service data bytes
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="workstationId">Out parameter for workstation ID</param>
        /// <returns>Whether operation is successful</returns>
        public static bool TryParseWorkstationIdFromServiceData(byte[] data, out Guid workstationId)
        {
            workstationId = Guid.Empty;

            // Two leading bytes plus a 16-byte Guid make 18 bytes at least. Anything past byte 17
            // is ignored.
            if (data == null || data.Length < 18)
                return false;

            byte[] workstationIdBytes = new byte[16];
            Array.Copy(data, 2, workstationIdBytes, 0, 16);
            // Guid(byte[]) reads its first three fields little-endian, so bytes 2-5 appear
            // reversed in the Guid's text form.
            workstationId = new Guid(workstationIdBytes);
            return true;
        }
    }
}
