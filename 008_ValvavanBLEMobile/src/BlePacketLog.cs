/*
 * Checks whether a byte array is exactly one BLE packet and renders a short log description of it.
 * A packet is a 4-byte header whose declared payload length matches the remaining bytes, with the
 * message type in the low two bits of the first byte and the command code in the fourth.
 */
using Valvavan.BLE.Common;
using System;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Describes BLE packets declared by the mobile BLE layers.
    /// </summary>
    internal static class BlePacketLog
    {
        public static bool IsSinglePacket(byte[] data)
            => data.Length >= 4 && BleProtocol.GetExpectedLength(data) == data.Length - 4;

        public static string Describe(byte[] data)
        {
            if (!IsSinglePacket(data))
                return $"{data.Length} bytes, not a single packet";

            // For a 6-byte packet whose header declares 2, length is 2 and the text reads "2-byte
            // payload".
            int length = data.Length - 4;
            string payload = length == 0 ? "no payload" : $"{length}-byte payload";
            byte code = data[3];

            return (data[0] & 0x03) switch
            {
                0 => $"command 0x{code:X2}, {payload}",
                1 => $"success response to 0x{code:X2}, {payload}",
                2 when length >= 4 => $"error response to 0x{code:X2}, error code 0x{BitConverter.ToUInt32(data, 4):X2}, {payload}",
                2 => $"error response to 0x{code:X2}, {payload}",
                var type => $"message of type {type} for 0x{code:X2}, {payload}",
            };
        }
    }
}
