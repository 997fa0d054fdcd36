/*
 * Builds or reads the device's disconnect request, which never expects a reply. Its payload is an
 * optional UTF-8 reason.
 */
using System.Linq;
using System.Text;

namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Command to request disconnection from the host   
    /// </summary>
    public class DisconnectRequestCommand : BleCommand
    {
        public string Reason { get; }

        public DisconnectRequestCommand(string reason = null)
            : base((byte)BleCoreCommands.DisconnectRequest, false)
        {
            IsResponseExpected = false;
            Reason = reason;
            Payload = reason == null ? [] : Encoding.UTF8.GetBytes(reason);
        }

        public DisconnectRequestCommand(BleIncomingMessage message)
            : base(message)
        {
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
            // An empty payload and a null reason map to each other in both directions, so no
            // reason survives a round trip as null.
            Reason = Payload.Length == 0 ? null : Encoding.UTF8.GetString(Payload);
        }
    }
}
