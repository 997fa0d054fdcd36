namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Represents a command sent by this device over BLE
    /// </summary>
    public class BleOutgoingCommand : BleCommand
    {
        /// <summary>
        /// Creates a command from an incoming message
        /// </summary>
        /// <param name="message">Incoming message</param>
        public BleOutgoingCommand(BleIncomingMessage message) : base(message)
        {
        }

        /// <summary>
        /// Creates a command with specified command code
        /// </summary>
        /// <param name="commandCode">Command code</param>
        /// <param name="isResponseExpected">Whether a response is expected</param>
        public BleOutgoingCommand(byte commandCode, bool isResponseExpected)
            : base(commandCode, isResponseExpected)
        {
        }

        /// <summary>
        /// Creates a command with specified command code and payload
        /// </summary>
        /// <param name="commandCode">Command code</param>
        /// <param name="payload">Command payload</param>
        /// <param name="isResponseExpected">Whether a response is expected</param>
        public BleOutgoingCommand(byte commandCode, byte[] payload, bool isResponseExpected)
            : base(commandCode, isResponseExpected)
        {
            // A null payload becomes empty, so serialization always sees an array.
            Payload = payload ?? Array.Empty<byte>();
        }
    }
}
