namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Defines constants for BLE service and characteristic IDs
    /// </summary>
    public static class BleDefines
    {
        /// <summary>
        /// Default pattern 0000XXXX-0000-1000-8000-00805F9B34FB
        /// </summary>
        public static readonly Guid BaseUuid = Guid.Parse("0000ABCD-0000-1000-8000-00805F9B34FB"); // Default pattern 0000XXXX-0000-1000-8000-00805F9B34FB
        public const ushort ServiceId = 65480; // 0xFFC8
        /// <summary>
        /// Static field order matters: BaseUuid must be initialized before this line runs or the
        /// UUID is built from an empty Guid.
        /// </summary>
        public static readonly Guid ServiceUuid = GenerateServiceUuid(ServiceId);

        public const ushort CharacteristicId = 35857; // 0x8C11
        public static readonly Guid CharacteristicUuid = GenerateCharacteristicUuid(CharacteristicId);

        public const ushort OldServiceId = 4660; // 0x1234 // Bluetooth Number 0x1234
        public const ushort OldCharacteristicId = 4661; // 0x1235 // Bluetooth Number 0x1235

        /// <summary>
        /// Timeout for GATT connection attempts for known devices. 
        /// This timeout is also applied during scan phase: if a target device is not found 
        /// after this duration, we proceed to connect.
        /// </summary>
        public const int KNOWN_DEVICE_CONNECT_TIMEOUT_SECONDS = 2;

        /// <summary>
        /// Fallback timeout for unknown device connect attempts (scans + GATT phase). 
        /// If this time elapses without locating the target device, an error is reported.
        /// </summary>
        public const int CONNECT_SCAN_FALLBACK_TIMEOUT_SECONDS = 10;

        /// <summary>
        /// Default duration of a BLE scan session
        /// </summary>
        public const int SCAN_TIMEOUT_SECONDS = 15;

        /// <summary>
        /// Interval at which to update RSSI (Received Signal Strength Indicator) 
        /// values for discovered BLE devices
        /// </summary>
        public const int RSSI_UPDATE_INTERVAL_MS = 1000;

        /// <summary>
        /// Generates a BLE service UUID by replacing bytes at positions 0x00 and 0x01 
        /// with a specific service ID according to the Bluetooth SIG pattern.
        /// </summary>
        /// <param name="serviceId">Service identifier to be embedded into the UUID</param>
        /// <returns>Complete UUID including the service identifier</returns>
        public static Guid GenerateServiceUuid(ushort serviceId)
        {
            byte[] bytes = BaseUuid.ToByteArray();
            // Guid.ToByteArray stores the first four-byte group little-endian, so bytes 0 and 1
            // are the low half of that group; 0xFFC8 gives a UUID starting 0000FFC8.
            bytes[0] = (byte)(serviceId & 0xFF);
            // The high byte goes into byte 1, e.g. 0xFF from 0xFFC8.
            bytes[1] = (byte)((serviceId >> 8) & 0xFF);
            return new Guid(bytes);
        }

        /// <summary>
        /// Generates a BLE characteristic UUID by replacing bytes at positions 0x00 and 0x01 
        /// with a specific characteristic ID according to the Bluetooth SIG pattern.
        /// </summary>
        /// <param name="characteristicId">Characteristic identifier to be embedded into the UUID</param>
        /// <returns>Complete UUID including the characteristic identifier</returns>
        public static Guid GenerateCharacteristicUuid(ushort characteristicId)
        {
            byte[] bytes = BaseUuid.ToByteArray();
            // Same layout as the service UUID; 0x8C11 gives a UUID starting 00008C11.
            bytes[0] = (byte)(characteristicId & 0xFF);
            bytes[1] = (byte)((characteristicId >> 8) & 0xFF);
            return new Guid(bytes);
        }
    }
}
