/*
 * Wraps an arbitrary byte array as the payload of the large data test command. The outgoing form
 * expects a reply, and the incoming form exposes the received bytes as TestData.
 */
namespace Valvavan.BLE.Common.Commands
{
    // Command code 102 for large data test
    public class LargeDataTestCommand : BleCommand
    {
        public byte[] TestData { get; }

        public LargeDataTestCommand(byte[] testData) : base((byte)BleCoreCommands.LargeDataTest, true)
        {
            IsResponseExpected = true;
            // TestData and Payload refer to the same array.
            TestData = testData;
            Payload = testData;
        }

        public LargeDataTestCommand(BleIncomingMessage message) : base(message)
        {
            TestData = message.Payload;
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
        }
    }
}
