using System;
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;

namespace Valvavan.BLE.Mobile.Commands
{
    /// <summary>
    /// Phone → PC notification that carries the current BLE RSSI value in dBm.
    /// No response is expected.
    /// </summary>
    public class RssiUpdateCommand : BleOutgoingCommand
    {
        /// <summary>
        /// RSSI value in dBm that was packed into the payload.
        /// </summary>
        public int Rssi { get; }

        public RssiUpdateCommand(int rssi)
            : base(100, isEncrypted: false)
        {
            IsResponseExpected = false;
            Rssi = rssi;
            // BitConverter uses the host byte order, usually little-endian, so -60 becomes four
            // bytes C4 FF FF FF.
            Payload = BitConverter.GetBytes(rssi);
        }

        public RssiUpdateCommand(BleIncomingMessage message)
            : base(message)
        {
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
            // Payloads shorter than four bytes read as 0 instead of failing; only the first four
            // bytes are used.
            Rssi = Payload.Length >= 4 ? BitConverter.ToInt32(Payload, 0) : 0;
        }
    }
}
