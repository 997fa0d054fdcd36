using static Valvavan.BLE.Common.Commands.BleCoreCommands;

namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Test command for large data packets
    /// </summary>
    public class LargeDataTestCommand : BleCommand
    {
        public byte[] TestData { get; }

        /// <summary>
        /// Creates a test command with specified data
        /// </summary>
        /// <param name="testData">Data to be sent</param>
        public LargeDataTestCommand(byte[] testData) : base((byte)BleCoreCommands.LargeDataTest, true)
        {
            // Set again even though the base constructor already set it to true.
            IsResponseExpected = true;
            TestData = testData;
            // Payload and TestData point to the same array.
            Payload = testData;
        }

        /// <summary>
        /// Creates a test command from received message
        /// </summary>
        /// <param name="message">Received message</param>
        public LargeDataTestCommand(BleIncomingMessage message) : base(message)
        {
            TestData = message.Payload;
            // A received large-data test is always treated as not needing a reply, whatever its
            // flags say.
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
        }
    }

    /// <summary>
    /// Simple test command
    /// </summary>
    public class TestCommand : BleCommand
    {
        public string Message { get; }

        /// <summary>
        /// Creates a test command with specified message
        /// </summary>
        /// <param name="message">Message to be sent</param>
        public TestCommand(string message) : base((byte)BleCoreCommands.Test, true)
        {
            // Set again although the base constructor already sets it to true.
            IsResponseExpected = true;
            Message = message;
            // A null message throws here, from the UTF-8 encoder.
            Payload = System.Text.Encoding.UTF8.GetBytes(message);
        }

        /// <summary>
        /// Creates a test command from received message
        /// </summary>
        /// <param name="message">Received message</param>
        public TestCommand(BleIncomingMessage message) : base(message)
        {
            CommandCode = message.CommandCode;
            IsResponseExpected = message.IsResponseExpected;
            Payload = message.Payload;

            // Parse message from response
            Message = message.Payload.Length > 0
                ? System.Text.Encoding.UTF8.GetString(message.Payload)
                : string.Empty;
        }
    }
}
