using Valvavan.BLE.Common.Commands;
using System;

namespace CyneZa.Modules.Ble.Commands
{
    /// <summary>
    /// Locks the paired workstation session over the workstation BLE link.
    /// The payload is empty.
    /// </summary>
    public class PcLockCommand : BleOutgoingCommand
    {
        public PcLockCommand()
            : base(4, true)
        {
            IsResponseExpected = true;
            Payload = Array.Empty<byte>();
        }
    }
}
