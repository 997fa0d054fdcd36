using System;

namespace Valvavan.BLE.Common
{
    public static class BleDefines
    {
        // Base UUID for BLE services and characteristics
        // Follows Bluetooth Base UUID format: 0000XXXX-0000-1000-8000-00805F9B34FB
        // where XXXX is the 16-bit ID, and the rest are fixed parts of the UUID

        public static readonly Guid BaseUuid = Guid.Parse("0000ABCD-0000-1000-8000-00805F9B34FB");

        public const ushort ServiceId = 0x1234;
        public const ushort CharacteristicId = 0x1235;

        // Scan timeout in seconds
        public const int SCAN_TIMEOUT_SECONDS = 15;

        // RSSI update interval (in milliseconds)
        public const int RSSI_UPDATE_INTERVAL_MS = 1000;

        public static readonly Guid ServiceUuid = GenerateServiceUuid(ServiceId);
        public static readonly Guid CharacteristicUuid = GenerateCharacteristicUuid(CharacteristicId);

        /// <summary>
        /// Generates a service UUID based on a 16-bit ID
        /// </summary>
        public static Guid GenerateServiceUuid(ushort serviceId)
        {
            byte[] bytes = BaseUuid.ToByteArray();
            bytes[0] = (byte)(serviceId & 0xFF);
            bytes[1] = (byte)((serviceId >> 8) & 0xFF);
            return new Guid(bytes);
        }

        /// <summary>
        /// Generates a characteristic UUID based on a 16-bit ID
        /// </summary>
        public static Guid GenerateCharacteristicUuid(ushort characteristicId)
        {
            byte[] bytes = BaseUuid.ToByteArray();
            bytes[0] = (byte)(characteristicId & 0xFF);
            bytes[1] = (byte)((characteristicId >> 8) & 0xFF);
            return new Guid(bytes);
        }
    }
}
