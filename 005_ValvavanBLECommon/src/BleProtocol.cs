/*
 * Defines the wire format: a 4-byte header, then the payload. The header holds a flags byte, a
 * little-endian 16-bit payload length and a command code byte. It builds command, success and
 * error packets and parses headers and error payloads. The low two flag bits give the packet type
 * (0 command, 1 success, 2 error), and 0x04 marks that a reply is expected. An error payload is a
 * 4-byte uint code written with BitConverter, followed by a UTF-8 message.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valvavan.BLE.Common
{
    public static class BleProtocol
    {
        // Constants and protocol definitions
        public const int HEADER_SIZE = 4;
        public const byte FLAG_COMMAND = 0x00;
        public const byte FLAG_SUCCESS_RESPONSE = 0x01;
        public const byte FLAG_ERROR_RESPONSE = 0x02;

        // Flags bits
        public const byte FLAG_RESPONSE_EXPECTED = 0x04;

        /// <summary>
        /// The length field is returned as read and is not compared with the bytes present. The
        /// payload is everything after byte 3.
        /// </summary>
        public static (byte Flags, ushort Length, byte CommandCode, byte[] Payload) ParseCommandPacket(byte[] packet)
        {
            if (packet == null || packet.Length < HEADER_SIZE)
            {
                throw new ArgumentException($"Packet must be at least {HEADER_SIZE} bytes");
            }

            byte flags = packet[0];
            // Example: bytes 0x2C and 0x01 give 0x012C, which is 300.
            ushort length = (ushort)(packet[1] | (packet[2] << 8));
            byte commandCode = packet[3];
            byte[] payload = packet.Length > HEADER_SIZE ? packet[HEADER_SIZE..] : [];

            return (flags, length, commandCode, payload);
        }

        /// <summary>
        /// Returns 0 for null or short input, which looks the same as a header announcing an empty
        /// payload.
        /// </summary>
        public static ushort GetExpectedLength(byte[] packet)
        {
            if (packet == null || packet.Length < HEADER_SIZE)
            {
                return 0; // Not enough data to determine length
            }

            return (ushort)(packet[1] | (packet[2] << 8));
        }

        #region Create Packet Methods

        internal static byte[] CreateCommandPacket(byte command, bool isResponseExpected, byte[] data = null)
        {
            int dataLength = data != null ? data.Length : 0;
            // Only the low 16 bits of the length are written. Payloads must stay under 65536 bytes
            // for the header to match the array, since 70000 bytes would be recorded as 4464.
            byte[] packet = new byte[HEADER_SIZE + dataLength];

            // Set flags (indicate this is a command) and the RESPONSE_EXPECTED flag if a response is expected
            byte flags = FLAG_COMMAND;
            if (isResponseExpected)
            {
                // Example: a command expecting a reply gets flags 0x04, otherwise 0x00.
                flags |= FLAG_RESPONSE_EXPECTED;
            }
            packet[0] = flags;

            // Set length
            packet[1] = (byte)(dataLength & 0xFF);
            packet[2] = (byte)((dataLength >> 8) & 0xFF);

            // Set command
            packet[3] = command;

            // Copy data if present
            if (data != null && data.Length > 0)
            {
                Array.Copy(data, 0, packet, HEADER_SIZE, data.Length);
            }

            return packet;
        }

        internal static byte[] CreateSuccessResponsePacket(byte commandCode, byte[] payload = null)
        {
            // Calculate payload size
            int payloadSize = payload?.Length ?? 0;

            // Create a buffer for the full packet (header + payload)
            byte[] packet = new byte[HEADER_SIZE + payloadSize];

            // Set flags (success response)
            packet[0] = FLAG_SUCCESS_RESPONSE;

            // Set length
            packet[1] = (byte)(payloadSize & 0xFF);
            packet[2] = (byte)((payloadSize >> 8) & 0xFF);

            // Set command code
            packet[3] = commandCode;

            // Copy payload
            if (payload != null && payload.Length > 0)
            {
                Array.Copy(payload, 0, packet, HEADER_SIZE, payload.Length);
            }

            return packet;
        }

        internal static byte[] CreateErrorResponsePacket(byte commandCode, uint errorCode, string errorMessage = null)
        {
            // Create error payload: 4 bytes for error code + variable length message
            byte[] errorPayload = errorMessage != null
                ? Encoding.UTF8.GetBytes(errorMessage)
                : Array.Empty<byte>();
            // Example: error code 5 with message "Hi" gives a payload length of 6 and a 10-byte
            // packet. A null message gives a payload of just the 4 code bytes.
            int payloadLength = 4 + errorPayload.Length; // 4 bytes for error code + message
            byte[] packet = new byte[HEADER_SIZE + payloadLength];

            // Set flags (error response)
            packet[0] = FLAG_ERROR_RESPONSE;

            // Set length
            packet[1] = (byte)(payloadLength & 0xFF);
            packet[2] = (byte)((payloadLength >> 8) & 0xFF);

            // Set command
            packet[3] = commandCode;

            // Set error code
            BitConverter.GetBytes(errorCode).CopyTo(packet, HEADER_SIZE);

            // Set error message
            if (errorPayload.Length > 0)
            {
                // The message starts right after the code, at byte offset 8 of the packet.
                errorPayload.CopyTo(packet, HEADER_SIZE + 4);
            }

            return packet;
        }

        internal static (uint ErrorCode, string ErrorMessage) ParseErrorPayload(byte[] payload)
        {
            // A short or null payload yields code 0 and an empty message instead of an exception.
            if (payload == null || payload.Length < 4)
            {
                return (0, string.Empty);
            }

            // BitConverter uses the machine's byte order, the same as CreateErrorResponsePacket,
            // so sender and receiver must share endianness.
            uint errorCode = BitConverter.ToUInt32(payload, 0);
            string errorMessage = payload.Length > 4
                ? Encoding.UTF8.GetString(payload, 4, payload.Length - 4)
                : string.Empty;

            return (errorCode, errorMessage);
        }

        #endregion
    }
}
