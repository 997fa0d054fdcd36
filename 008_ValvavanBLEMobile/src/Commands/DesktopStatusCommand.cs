using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;

namespace Valvavan.BLE.Mobile.Commands
{
    /// <summary>
    /// One-byte reply from the workstation telling whether it can log on.
    /// </summary>
    internal class DesktopStatusCommand : BleIncomingCommand
    {
        public bool CanLogon { get; private set; }

        public DesktopStatusCommand(BleIncomingMessage message)
            : base(message)
        {
            // Only the byte 1 means can log on; any other value reads as false, and an empty
            // payload throws.
            CanLogon = message.Payload[0] == 1;
        }
    }
}
