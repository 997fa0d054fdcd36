/*
 * Carries the workstation's disconnect notice with an optional UTF-8 reason: one constructor
 * encodes a given reason into the payload, the other decodes a received message's payload back
 * into Reason.
 */
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;
using System;
using System.Text;

namespace Valvavan.BLE.Mobile.Commands
{
    /// <summary>
    /// Fire-and-forget: the workstation is leaving the link and the client must stop.
    /// </summary>
    public class DisconnectRequestCommand : BleIncomingCommand
    {
        public string? Reason { get; }

        public DisconnectRequestCommand(string? reason = null) : base((byte)BleCoreCommands.DisconnectRequest, false)
        {
            IsResponseExpected = false;
            Reason = reason;
            Payload = reason == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(reason);
        }

        public DisconnectRequestCommand(BleIncomingMessage message) : base(message)
        {
            IsResponseExpected = false;
            CommandCode = message.CommandCode;
            Payload = message.Payload;
            // An empty payload reads back as a null reason, so a null reason and a received empty
            // message both give Reason null, while "bye" travels as three bytes.
            Reason = Payload.Length == 0 ? null : Encoding.UTF8.GetString(Payload);
        }
    }
}
