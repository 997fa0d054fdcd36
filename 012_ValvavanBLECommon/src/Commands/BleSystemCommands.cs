/*
 * Defines two system commands that need no reply, an RSSI report and a disconnect request. Each
 * can be built from a value for sending or parsed from a received message, and the two
 * constructors mirror each other's encoding.
 */
using System;

namespace Valvavan.BLE.Common.Commands;

public class RssiUpdateCommand : BleCommand
{
    public int Rssi { get; }

    public RssiUpdateCommand(int rssi) : base(100, false)
    {
        IsResponseExpected = false;
        Rssi = rssi;
        // Four bytes in the host's byte order, which the parsing constructor reads back the same
        // way.
        Payload = BitConverter.GetBytes(rssi);
    }

    public RssiUpdateCommand(BleIncomingMessage message) : base(message)
    {
        IsResponseExpected = false;
        CommandCode = message.CommandCode;
        Payload = message.Payload;
        // A payload shorter than four bytes yields 0 instead of throwing.
        Rssi = Payload.Length >= 4 ? BitConverter.ToInt32(Payload, 0) : 0;
    }
}

public class DisconnectRequestCommand : BleCommand
{
    public string Reason { get; }

    public DisconnectRequestCommand(string? reason = null) : base(103, false)
    {
        IsResponseExpected = false;
        Reason = reason;
        Payload = reason == null ? Array.Empty<byte>() : System.Text.Encoding.UTF8.GetBytes(reason);
    }

    public DisconnectRequestCommand(BleIncomingMessage message) : base(message)
    {
        IsResponseExpected = false;
        CommandCode = message.CommandCode;
        Payload = message.Payload;
        // An empty payload maps back to null, so an empty-string reason also arrives as null.
        Reason = Payload.Length == 0 ? null : System.Text.Encoding.UTF8.GetString(Payload);
    }
}
