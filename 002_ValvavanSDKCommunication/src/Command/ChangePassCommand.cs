/*
 * Builds the 0xA016 frame that sends the old and new passwords, each as a length byte followed by
 * exactly 32 bytes.
 */
using System;
using Valvavan.SDK.Communication.Device;

namespace Valvavan.SDK.Communication.Command
{
    sealed class ChangePassCommand: CommandBase
    {
        public ChangePassCommand(byte[] oldPass, byte[] newPass)
        {
            if (oldPass.Length != 32 || newPass.Length != 32)
                throw new ArgumentException();

            // Both inputs are exactly 32 bytes here, so len is 32 + 32 + 2 length bytes = 66.
            ushort len = (ushort)(oldPass.Length + newPass.Length + 2);
      
            Data = CreateData(MESSAGE_HEADER_LEN + len);
            PutValue((ushort)0xA016, true);
            PutValue(len, true);

            PutValue((byte)oldPass.Length);
            PutValue(oldPass);

            PutValue((byte)newPass.Length);
            PutValue(newPass);
        }
    }
}
