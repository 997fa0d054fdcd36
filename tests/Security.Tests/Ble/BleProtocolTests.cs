using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;
using Xunit;

namespace Security.Tests.Ble
{
    public class BleProtocolTests
    {
        [Fact]
        public void CommandPacketRoundTripsThroughIncomingMessage()
        {
            var command = new BleOutgoingCommand(0x01, new byte[] { 9, 8, 7 }, isResponseExpected: true);

            var message = new BleIncomingMessage(command.CreateMessageData());

            Assert.True(message.IsComplete);
            Assert.True(message.IsCommand);
            Assert.True(message.IsResponseExpected);
            Assert.Equal(0x01, message.CommandCode);
            Assert.Equal(new byte[] { 9, 8, 7 }, message.Payload);
        }

        [Fact]
        public void ErrorResponseCarriesCodeAndMessage()
        {
            var packet = new byte[] { BleProtocol.FLAG_ERROR_RESPONSE, 6, 0, 0x02, 0x2A, 0, 0, 0, (byte)'n', (byte)'o' };

            var message = new BleIncomingMessage(packet);

            Assert.True(message.IsErrorResponse);
            Assert.Equal(42u, message.ErrorCode);
            Assert.Equal("no", message.ErrorMessage);
        }

        [Fact]
        public void ShortPacketIsIncompleteAndLongerThanDeclaredIsRejected()
        {
            Assert.False(new BleIncomingMessage(new byte[] { 1, 5, 0, 3, 1 }).IsComplete);
            Assert.Throws<ArgumentException>(() => new BleIncomingMessage(new byte[] { 1, 1, 0, 3, 1, 2 }));
            Assert.Throws<ArgumentException>(() => BleProtocol.ParseCommandPacket(new byte[] { 1, 2 }));
        }
    }
}
