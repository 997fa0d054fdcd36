/*
 * Describes a workstation unlock by password as a command that waits for a response, and turns its
 * four text fields into the payload sent to the device.
 */
using Valvavan.BLE.Common.Commands;
using System.Text;

namespace CyneZa.Modules.Ble.Commands
{
    public class PcUnlockWithPasswordCommand : BleOutgoingCommand
    {
        public string Name { get; }
        public string Login { get; }
        public string Password { get; }
        public string RoutingId { get; }

        public PcUnlockWithPasswordCommand(string name, string login, string password, string routingId = null)
            : base((byte)BleCommands.PcUnlockWithPassword, true)
        {
            IsResponseExpected = true;

            Name = name;
            Login = login;
            Password = password;
            // A null routing id becomes empty. For example, name "A", login "b", password "c" and
            // no routing id give the UTF-8 bytes of "A\0b\0c\0", which ends with a separator
            // followed by an empty field.
            RoutingId = routingId ?? string.Empty;

            // Format: name,0x00,login,0x00,password,0x00,routingId
            Payload = Encoding.UTF8.GetBytes($"{Name}\0{Login}\0{Password}\0{RoutingId}");
        }
    }
}
