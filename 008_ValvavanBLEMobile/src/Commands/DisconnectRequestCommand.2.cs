/*
 * Builds or parses a disconnect message with command code 103, unencrypted and expecting no
 * response, whose optional reason travels as UTF-8 payload bytes.
 */
using System;
using System.Text;
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;

namespace Valvavan.BLE.Mobile.Commands
{
    /// <summary>
    /// Phone → PC request to perform a graceful BLE disconnect.
    /// No response is expected.
    /// </summary>
    public class DisconnectRequestCommand : BleIncomingCommand
    {
        public string Reason { get; }

        /// <summary>
        /// A null reason yields an empty payload, so the message carries only the command code.
        /// </summary>
        public DisconnectRequestCommand(string? reason = null)
            : base(103, isEncrypted: false)
        {
            IsResponseExpected = false;
            Reason = reason;
            Payload = reason == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(reason);
        }

        public DisconnectRequestCommand(BleIncomingMessage message)
            : base(message)
        {
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
            // An empty payload maps back to null, so a reason of "" round-trips as null.
            Reason = Payload.Length == 0 ? null : Encoding.UTF8.GetString(Payload);
        }
    }
}
