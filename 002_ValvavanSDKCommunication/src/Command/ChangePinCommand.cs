/*
 * Builds the 0xA023 frame holding two PINs, each zero-padded to a fixed 8 bytes, with pin written
 * before oldPin.
 */
using Valvavan.SDK.Communication.Device;
using System;

namespace Valvavan.SDK.Communication.Command
{
    class ChangePinCommand: CommandBase
    {
        public ChangePinCommand(byte[] pin, byte[] oldPin)
        {
            // Each PIN must be 1 to 8 bytes. For example, a 4-byte PIN is copied and then followed
            // by four zero bytes, and len is always 16.
            if (pin.Length < 1 || pin.Length > 8 || oldPin.Length < 1 || oldPin.Length > 8)
                throw new ArgumentException();

            byte[] pinWithLength = new byte[8];
            Array.Copy(pin, pinWithLength, pin.Length);

            byte[] oldPinWithLength = new byte[8];
            Array.Copy(oldPin, oldPinWithLength, oldPin.Length);

            ushort len = (ushort)(pinWithLength.Length + oldPinWithLength.Length);

            Data = CreateData(MESSAGE_HEADER_LEN + len);
            PutValue((ushort)0xA023, true);
            PutValue(len, true);
            PutValue(pinWithLength);
            PutValue(oldPinWithLength);
        }
    }
}
