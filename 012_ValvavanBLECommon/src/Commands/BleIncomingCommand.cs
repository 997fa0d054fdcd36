namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Represents a command received from the peripheral device over BLE
    /// </summary>
    public class BleIncomingCommand : BleCommand
    {
        /// <summary>
        /// Creates a command from an incoming message
        /// </summary>
        /// <param name="message">Incoming message</param>
        public BleIncomingCommand(BleIncomingMessage message) : base(message) { }

        /// <summary>
        /// Creates a command with specified command code
        /// </summary>
        /// <param name="commandCode">Command code</param>
        /// <param name="isResponseExpected">Whether a response is expected</param>
        public BleIncomingCommand(byte commandCode, bool isResponseExpected) : base(commandCode, isResponseExpected) { }
    }
}
