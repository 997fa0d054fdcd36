namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Represents a response received in response to a command sent by this device
    /// </summary>
    public sealed class BleOutgoingCommandResponse : BleResponse
    {
        /// <summary>
        /// Creates a success response
        /// </summary>
        /// <param name="commandCode">Command code</param>
        /// <param name="payload">Response payload</param>
        public BleOutgoingCommandResponse(byte commandCode, byte[] payload) : base(commandCode, payload)
        {
        }

        /// <summary>
        /// Creates an error response
        /// </summary>
        /// <param name="commandCode">Original command code</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">Human-readable error message</param>
        public BleOutgoingCommandResponse(byte commandCode, uint errorCode, string errorMessage = null)
            : base(commandCode, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// Creates a response from message
        /// </summary>
        /// <param name="message">BLE incoming message</param>
        public BleOutgoingCommandResponse(BleIncomingMessage message) : base(message)
        {
        }

        /// <summary>
        /// Creates a success response without payload
        /// </summary>
        /// <param name="commandCode">Command code of the original request</param>
        public BleOutgoingCommandResponse(byte commandCode) : base(commandCode, Array.Empty<byte>())
        {
        }

        /// <summary>
        /// Creates a success response from message
        /// </summary>
        /// <param name="message">Incoming message containing the response</param>
        public static BleOutgoingCommandResponse FromMessage(BleIncomingMessage message)
        {
            // An explicit null check, since the base constructor would fail on the message itself.
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // The result may still be an error response; this returns whatever the message
            // carries.
            return new BleOutgoingCommandResponse(message);
        }
    }
}
