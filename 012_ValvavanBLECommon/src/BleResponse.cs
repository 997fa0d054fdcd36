namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Represents an abstract BLE response
    /// </summary>
    public abstract class BleResponse
    {
        public byte CommandCode { get; set; }
        public bool IsSuccess { get; set; }
        public byte[] MessageData { get; }
        public string? ErrorMessage { get; set; }
        public uint ErrorCode { get; set; }
        public byte[] Payload { get; } = Array.Empty<byte>();

        /// <summary>
        /// Creates a new success response
        /// </summary>
        /// <param name="commandCode">Original command code</param>
        /// <param name="payload">Response payload</param>
        public BleResponse(byte commandCode, byte[] payload)
        {
            CommandCode = commandCode;
            IsSuccess = true;
            Payload = payload;
            // The wire packet is built once here; later changes to CommandCode do not update
            // MessageData.
            MessageData = BleProtocol.CreateSuccessResponsePacket(CommandCode, Payload);
        }

        /// <summary>
        /// Creates a new error response
        /// </summary>
        /// <param name="commandCode">Original command code</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">Human-readable error message</param>
        public BleResponse(byte commandCode, uint errorCode, string? errorMessage = null)
        {
            CommandCode = commandCode;
            ErrorCode = errorCode;
            IsSuccess = false;
            ErrorMessage = errorMessage;
            // A null message sends only the four error-code bytes.
            MessageData = BleProtocol.CreateErrorResponsePacket(CommandCode, errorCode, errorMessage);
        }

        /// <summary>
        /// Creates a response from an incoming message
        /// </summary>
        /// <param name="message">BLE incoming message</param>
        /// <exception cref="ArgumentException">Thrown when message is not a response</exception>
        public BleResponse(BleIncomingMessage message)
        {
            // Commands are rejected, so a response is built only from flags 0x01 or 0x02.
            if (!message.IsResponse)
                throw new ArgumentException("Message is not a response", nameof(message));

            CommandCode = message.CommandCode;
            MessageData = message.MessageData;

            if (message.IsErrorResponse)
            {
                IsSuccess = false;
                ErrorCode = message.ErrorCode;
                ErrorMessage = message.ErrorMessage;
            }
            else
            {
                IsSuccess = true;
                ErrorCode = 0;
                ErrorMessage = null;
                // Error responses leave Payload empty; the error details live in ErrorCode and
                // ErrorMessage instead.
                Payload = message.Payload;
            }
        }

        public string GetPayloadAsString()
        {
            if (Payload == null || Payload.Length == 0)
                return string.Empty;

            return System.Text.Encoding.UTF8.GetString(Payload);
        }
    }
}
