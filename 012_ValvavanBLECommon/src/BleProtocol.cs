namespace Valvavan.BLE.Common
{
    /// <summary>
    /// BLE Protocol packet format handler
    /// Header: [flags][length_lo][length_hi][command_code]
    /// </summary>
    public static class BleProtocol
    {
        public const int HEADER_SIZE = 4;

        public const byte FLAG_COMMAND = 0x00;
        public const byte FLAG_SUCCESS_RESPONSE = 0x01;
        public const byte FLAG_ERROR_RESPONSE = 0x02;
        public const byte FLAG_RESPONSE_EXPECTED = 0x04;

        /// <summary>
        /// Parses a protocol packet from raw BLE data
        /// </summary>
        /// <param name="packet">Raw packet data</param>
        /// <returns>Parsed packet components</returns>
        public static (byte Flags, ushort Length, byte CommandCode, byte[] Data) ParseCommandPacket(byte[] packet)
        {
            // A null packet throws ArgumentException here too, not ArgumentNullException.
            if (packet == null || packet.Length < HEADER_SIZE)
                throw new ArgumentException($"Packet must be at least {HEADER_SIZE} bytes");

            byte flags = packet[0];
            // Length is little-endian across bytes 1 and 2; e.g. 0x2C 0x01 gives 300.
            ushort length = (ushort)(packet[1] | (packet[2] << 8));
            byte commandCode = packet[3];
            // All bytes after the header are returned regardless of the declared length; the
            // caller compares the two.
            byte[] data = packet.Length > HEADER_SIZE ? packet[HEADER_SIZE..] : Array.Empty<byte>();

            return (flags, length, commandCode, data);
        }

        /// <summary>
        /// Reads the declared payload length without throwing; null or short input yields 0.
        /// </summary>
        public static ushort GetExpectedLength(byte[] packet)
        {
            if (packet == null || packet.Length < HEADER_SIZE)
                return 0;
            return (ushort)(packet[1] | (packet[2] << 8));
        }

        /// <summary>
        /// Creates a command packet according to the protocol
        /// </summary>
        /// <param name="command">Command code</param>
        /// <param name="isResponseExpected">Whether a response is expected</param>
        /// <param name="data">Command data (optional)</param>
        /// <returns>Complete command packet</returns>
        internal static byte[] CreateCommandPacket(byte command, bool isResponseExpected, byte[]? data = null)
        {
            int dataLength = data?.Length ?? 0;
            int totalPacketSize = HEADER_SIZE + dataLength;

            byte[] packet = new byte[totalPacketSize];

            // Header
            byte flags = isResponseExpected ? FLAG_RESPONSE_EXPECTED : FLAG_COMMAND;
            packet[0] = flags;
            // Only 16 bits are written, so a payload over 65535 bytes wraps in the header while
            // the whole array is still copied.
            packet[1] = (byte)(dataLength & 0xFF);
            packet[2] = (byte)((dataLength >> 8) & 0xFF);
            packet[3] = command;

            // Data
            if (data != null && data.Length > 0)
            {
                Array.Copy(data, 0, packet, HEADER_SIZE, data.Length);
            }

            return packet;
        }

        /// <summary>
        /// Creates a success response packet
        /// </summary>
        /// <param name="commandCode">Original command code</param>
        /// <param name="data">Response data (optional)</param>
        /// <returns>Complete response packet</returns>
        internal static byte[] CreateSuccessResponsePacket(byte commandCode, byte[]? data = null)
        {
            // A null payload produces a bare 4-byte header with length 0.
            byte[] response = new byte[HEADER_SIZE + (data?.Length ?? 0)];
            response[0] = FLAG_SUCCESS_RESPONSE;
            response[1] = (byte)((data?.Length ?? 0) & 0xFF);
            response[2] = (byte)(((data?.Length ?? 0) >> 8) & 0xFF);
            response[3] = commandCode;

            if (data != null && data.Length > 0)
            {
                Array.Copy(data, 0, response, HEADER_SIZE, data.Length);
            }

            return response;
        }

        /// <summary>
        /// Creates an error response packet
        /// </summary>
        /// <param name="commandCode">Original command code</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>Complete error response packet</returns>
        internal static byte[] CreateErrorResponsePacket(byte commandCode, uint errorCode, string? errorMessage = null)
        {
            byte[] errorData = errorMessage != null ? System.Text.Encoding.UTF8.GetBytes(errorMessage) : Array.Empty<byte>();
            // The 4 here is the error code size, which happens to equal HEADER_SIZE; e.g. a 5-byte
            // message gives payload 9 and packet 13.
            int payloadSize = HEADER_SIZE + errorData.Length; // errorCode (4 bytes) + errorMessage
            int totalPacketSize = HEADER_SIZE + payloadSize;

            byte[] response = new byte[totalPacketSize];
            response[0] = FLAG_ERROR_RESPONSE;
            response[1] = (byte)(payloadSize & 0xFF);
            response[2] = (byte)((payloadSize >> 8) & 0xFF);
            response[3] = commandCode;

            // Add error code (little-endian 32-bit)
            var errorCodeBytes = BitConverter.GetBytes(errorCode);
            errorCodeBytes.CopyTo(response, HEADER_SIZE);

            // Add error message if present
            if (errorData.Length > 0)
            {
                errorData.CopyTo(response, HEADER_SIZE + 4);
            }

            return response;
        }

        /// <summary>
        /// Parses error payload from received response data
        /// </summary>
        /// <param name="payload">Received error payload data</param>
        /// <returns>Parsed error information</returns>
        internal static (uint ErrorCode, string ErrorMessage) ParseErrorPayload(byte[] payload)
        {
            // A null or short payload yields code 0 and an empty message rather than an exception.
            if (payload == null || payload.Length < 4)
                return (0, string.Empty);

            // Extract error code (first 4 bytes, little-endian)
            uint errorCode = BitConverter.ToUInt32(payload, 0);

            // Remaining bytes are UTF-8 error message
            string errorMessage = payload.Length > 4
                ? System.Text.Encoding.UTF8.GetString(payload, 4, payload.Length - 4)
                : string.Empty;

            return (errorCode, errorMessage);
        }
    }
}
