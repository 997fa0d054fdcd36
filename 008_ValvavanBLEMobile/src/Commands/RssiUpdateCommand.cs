/*
 * Wraps a signal strength reading as a four-byte payload in the machine's byte order: the int
 * constructor encodes it with BitConverter, and the message constructor decodes it back.
 */
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;
using System;
using System.Text;

namespace Valvavan.BLE.Mobile.Commands
{
    /// <summary>
    /// Signed 32-bit RSSI, command code 100. Fire-and-forget.
    /// </summary>
    public class RssiUpdateCommand : BleOutgoingCommand
    {
        public int Rssi { get; }

        public RssiUpdateCommand(int rssi) : base((byte)BleCoreCommands.RssiUpdate, false)
        {
            IsResponseExpected = false;
            Rssi = rssi;

            Payload = BitConverter.GetBytes(rssi);
        }

        public RssiUpdateCommand(BleIncomingMessage message) : base(message)
        {
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
            // Payloads under four bytes read as 0, and bytes past the first four are ignored.
            Rssi = Payload.Length >= 4 ? BitConverter.ToInt32(Payload, 0) : 0;
        }
    }
}
