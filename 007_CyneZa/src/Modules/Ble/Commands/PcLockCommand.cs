/*
 * Builds the outgoing BLE command that asks a workstation to lock; it has an empty payload and
 * expects a response.
 */
using Valvavan.BLE.Common.Commands;

namespace CyneZa.Modules.Ble.Commands
{
    public class PcLockCommand : BleOutgoingCommand
    {
        public PcLockCommand() : base((byte)BleCommands.PcLock, true)
        {
            IsResponseExpected = true;
            Payload = new byte[] { };
        }
    }
}
