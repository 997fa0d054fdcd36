namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Represents an incoming message received via BLE
    /// </summary>
    public class BleIncomingMessage
    {
        public bool IsComplete { get; private set; }
        public byte Flags { get; private set; }
        public ushort Length { get; private set; }
        public byte CommandCode { get; private set; }
        /// <summary>
        /// Only the two response bits are masked, so FLAG_RESPONSE_EXPECTED does not affect this
        /// test; flags 0x04 still count as a command.
        /// </summary>
        public bool IsCommand => ((Flags & (BleProtocol.FLAG_SUCCESS_RESPONSE | BleProtocol.FLAG_ERROR_RESPONSE)) == BleProtocol.FLAG_COMMAND);
        public bool IsSuccessResponse => ((Flags & (BleProtocol.FLAG_SUCCESS_RESPONSE | BleProtocol.FLAG_ERROR_RESPONSE)) == BleProtocol.FLAG_SUCCESS_RESPONSE);
        /// <summary>
        /// Flags with both response bits set (0x03) match none of command, success or error.
        /// </summary>
        public bool IsErrorResponse => ((Flags & (BleProtocol.FLAG_SUCCESS_RESPONSE | BleProtocol.FLAG_ERROR_RESPONSE)) == BleProtocol.FLAG_ERROR_RESPONSE);
        public bool IsResponse => IsSuccessResponse || IsErrorResponse;
        public bool IsResponseExpected => ((Flags & BleProtocol.FLAG_RESPONSE_EXPECTED) != 0);
        public uint ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public byte[] MessageData { get; private set; } = Array.Empty<byte>();
        public byte[] Payload { get; private set; } = Array.Empty<byte>();

        private int _receivedDataSize = 0;
        private readonly List<byte> _payloadBuffer = new();

        /// <summary>
        /// Parses the first packet of an incoming message
        /// </summary>
        /// <param name="data">First packet of the incoming message</param>
        public BleIncomingMessage(byte[] data)
        {
            // The raw first packet is kept as is, header included.
            MessageData = data ?? throw new ArgumentNullException(nameof(data), "Data cannot be null");
            var (flags, length, commandCode, payloadChunk) = BleProtocol.ParseCommandPacket(data);
            Flags = flags;
            Length = length;
            CommandCode = commandCode;
            _payloadBuffer.AddRange(payloadChunk);
            _receivedDataSize = data.Length;
            // Length counts payload bytes only, not the 4-byte header; e.g. a 10-byte packet with
            // length 6 is complete.
            if (_payloadBuffer.Count > length)
                throw new ArgumentException($"Received more data than expected. Expected: {length}, Received: {_payloadBuffer.Count}");
            // When the packet holds less than Length, the message stays incomplete and Payload
            // stays empty, since AppendData does nothing.
            IsComplete = _payloadBuffer.Count == length;
            if (IsComplete)
            {
                Payload = _payloadBuffer.ToArray();
                ParsePayload();
            }
        }

        /// <summary>
        /// Accepts a continuation packet; continuation packets are not supported and the data is ignored
        /// </summary>
        /// <param name="data">Continuation packet data</param>
        public void AppendData(byte[] data)
        {
        }

        /// <summary>
        /// Parse payload based on response type after complete data reception
        /// </summary>
        private void ParsePayload()
        {
            // At least four bytes are needed for the little-endian error code; any bytes after it
            // form the UTF-8 message.
            if (IsErrorResponse && Payload.Length >= 4)
            {
                // For error responses, parse error code and message
                var (errorCode, errorMessage) = BleProtocol.ParseErrorPayload(Payload);
                ErrorCode = errorCode;
                ErrorMessage = errorMessage;
            }
            else if (IsErrorResponse && Payload.Length < 4)
            {
                // A short error payload still yields a non-null message, so readers always get
                // text.
                ErrorCode = 0;
                ErrorMessage = "Unknown error";
            }

            // For success responses, payload is already set
        }
    }
}
