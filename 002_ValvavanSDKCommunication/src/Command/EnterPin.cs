/*
 * Builds the PIN entry command: code 0xA00B, an argument length of 8, then the PIN bytes, in a
 * frame padded to 16 bytes. PINs of 1 to 8 bytes pass the check, and empty or longer ones throw.
 */
using System;

namespace Valvavan.SDK.Communication.Command
{
    public class EnterPinReply : ReplyBase
    {
        public EnterPinReply(byte[] data) : base(data)
        {
        }
    }

    sealed class EnterPinCommand : CommandBase
    {
        public EnterPinCommand(byte[] pin)
        {
            if (pin.Length < 1 || pin.Length > 8)
                throw new ArgumentException("PIN is too long. Max length - 8 chars");

            byte[] pinVal = new byte[8];
            Array.Copy(pin, pinVal, pin.Length);

            ushort argLen = (ushort)pinVal.Length;

            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((ushort)0xA00B, true);
            PutValue(argLen, true);
            PutValue(pin);
        }
    }


}
