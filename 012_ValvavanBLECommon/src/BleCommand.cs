namespace Valvavan.BLE.Common
{
    /// <summary>
    /// Base class for all BLE commands
    /// </summary>
    public abstract class BleCommand
    {
        /// <summary>
        /// A single byte, so at most 256 codes; BleCoreCommands uses values 100 and above.
        /// </summary>
        public byte CommandCode { get; protected set; }
        public bool IsResponseExpected { get; protected set; }
        /// <summary>
        /// Never null by default, so CreateMessageData can always hand it to the packet builder.
        /// </summary>
        public byte[] Payload { get; protected set; } = Array.Empty<byte>();

        /// <summary>
        /// Creates a new command
        /// </summary>
        /// <param name="commandCode">Command code</param>
        /// <param name="isResponseExpected">Whether a response is expected</param>
        protected BleCommand(byte commandCode, bool isResponseExpected)
        {
            CommandCode = commandCode;
            IsResponseExpected = isResponseExpected;
        }

        /// <summary>
        /// Creates a command from an incoming message
        /// </summary>
        /// <param name="message">Incoming message</param>
        public BleCommand(BleIncomingMessage message)
        {
            CommandCode = message.CommandCode;
            IsResponseExpected = message.IsResponseExpected;
            // The payload array is shared with the message, not copied.
            Payload = message.Payload;
        }

        /// <summary>
        /// Serializes the command to a packet for transmission using the new protocol format
        /// </summary>
        /// <returns>Serialized command packet</returns>
        public byte[] CreateMessageData()
        {
            // The flags byte carries only FLAG_RESPONSE_EXPECTED or nothing; commands never set
            // the response bits.
            return BleProtocol.CreateCommandPacket(CommandCode, IsResponseExpected, Payload);
        }
    }
}
