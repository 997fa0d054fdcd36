/*
 * Sends an RSSI integer as a 4-byte BitConverter payload with no reply expected. The incoming form
 * reads the first 4 bytes back.
 */
using System;
using System.Text;

namespace Valvavan.BLE.Common.Commands
{
    /// <summary>
    /// Command to send RSSI (Received Signal Strength Indicator) to the host  
    /// </summary>
    public class RssiUpdateCommand : BleCommand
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
            // Example: -60 encodes to 4 bytes and reads back as -60. A payload under 4 bytes gives
            // 0.
            Rssi = Payload.Length >= 4 ? BitConverter.ToInt32(Payload, 0) : 0;
        }
    }
}
