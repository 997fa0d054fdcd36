namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Represents a response sent by this device to a command received from the peer
    /// </summary>
    public sealed class BleIncomingCommandResponse : BleResponse
    {
        /// <summary>
        /// Creates a new successful response
        /// </summary>
        /// <param name="commandCode">Command code of the original request</param>
        /// <param name="payload">Response payload</param>
        public BleIncomingCommandResponse(byte commandCode, byte[] payload) : base(commandCode, payload)
        {
        }

        /// <summary>
        /// Creates a new error response
        /// </summary>
        /// <param name="commandCode">Command code of the original request</param>
        /// <param name="errorCode">Error code</param>
        /// <param name="errorMessage">Human-readable error message</param>
        public BleIncomingCommandResponse(byte commandCode, uint errorCode, string errorMessage = null)
            : base(commandCode, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// Creates a response from an incoming message
        /// </summary>
        /// <param name="message">Incoming message containing the response</param>
        public BleIncomingCommandResponse(BleIncomingMessage message) : base(message)
        {
        }

        /// <summary>
        /// Creates a success response without payload
        /// </summary>
        /// <param name="commandCode">Command code of the original request</param>
        public BleIncomingCommandResponse(byte commandCode) : base(commandCode, Array.Empty<byte>())
        {
        }
    }
}
