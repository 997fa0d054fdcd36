/*
 * Sends UTF-8 text as the test command and expects a reply. The incoming form decodes the payload
 * into Message, giving an empty string for an empty payload, and keeps the sender's reply flag.
 */
using System.Text;

namespace Valvavan.BLE.Common.Commands
{
    public class TestCommand : BleCommand
    {        
        public string Message { get; }
        public TestCommand(string message) : base((byte)BleCoreCommands.Test, true)
        {
            IsResponseExpected = true;
            Message = message;
            // The message must not be null, because Encoding.UTF8.GetBytes throws on null.
            Payload = Encoding.UTF8.GetBytes(message);
        }

        public TestCommand(BleIncomingMessage message) : base(message)
        {
            CommandCode = message.CommandCode;
            IsResponseExpected = message.IsResponseExpected;
            Payload = message.Payload;
            Message = message.Payload.Length > 0 ? Encoding.UTF8.GetString(message.Payload) : string.Empty;
        }
    }
}
