/*
 * Describes a workstation unlock with a PIN as a command that waits for a response. Its five text
 * fields are joined with NUL separators and encoded as UTF-8 to form the payload.
 */
using Valvavan.BLE.Common.Commands;
using System.Text;

namespace CyneZa.Modules.Ble.Commands
{
    public class PcUnlockWithVscCommand : BleOutgoingCommand
    {
        public string Name { get; }
        public string Domain { get; }
        public string Pin { get; }
        public string PhoneId { get; }
        public string RoutingId { get; }

        public PcUnlockWithVscCommand(string name, string domain, string pin, string phoneId, string routingId = null)
            : base((byte)BleCommands.PcUnlockWithVsc, true)
        {
            IsResponseExpected = true;
            Name = name;
            Domain = domain;
            Pin = pin;
            PhoneId = phoneId;
            // A null routing id becomes an empty last field, so the payload always holds four
            // separators. A null field earlier in the list interpolates as empty text too, which
            // keeps the field positions in place.
            RoutingId = routingId ?? string.Empty;

            // Format: name,0x00,domain,0x00,pin,0x00,phoneId,0x00,routingId
            Payload = Encoding.UTF8.GetBytes($"{Name}\0{Domain}\0{Pin}\0{PhoneId}\0{RoutingId}");
        }
    }
}
