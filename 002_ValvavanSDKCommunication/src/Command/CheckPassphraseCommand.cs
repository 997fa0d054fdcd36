/*
 * Builds the 0xA007 frame: a 4-byte timestamp followed by the key.
 */
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;
using System;

namespace Valvavan.SDK.Communication.Command
{
    sealed class CheckPassphraseCommand : CommandBase
    {
        public CheckPassphraseCommand(DateTime ctime, byte[] key)
        {
            byte[] ctimeBytes = BitConverter.GetBytes((int)ConvertUtils.ConvertToUnixTime(ctime));
            
            // The length covers the timestamp and the key; a 32-byte key gives 36, and Data is
            // then header plus 36 bytes.
            ushort len = (ushort)(key.Length + ctimeBytes.Length);
            Data = CreateData(MESSAGE_HEADER_LEN + len);
            PutValue((ushort)0xA007, true);
            PutValue(len, true);

            PutValue(ctimeBytes);
            PutValue(key);
        }

    }
}
