/*
 * Parses an incoming status message whose first payload byte sets CanLogon: 0x01 gives true, any
 * other value false, and the payload needs at least one byte.
 */
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;

namespace Valvavan.BLE.Mobile.Commands
{
    class DesktopStatusCommand : BleIncomingCommand
    {
        public bool CanLogon { get;  private set; }

        public DesktopStatusCommand(BleIncomingMessage message) 
            : base(message)
        {
            CanLogon = message.Payload[0] == 0x01 ? true : false;
        }
    }
}
