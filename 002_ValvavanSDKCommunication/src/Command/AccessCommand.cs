/*
 * Builds the 0xA009 request frame, which carries access settings, a timestamp and a key; the
 * fields are written in order into a buffer sized header plus length.
 */
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;
using System;

namespace Valvavan.SDK.Communication.Command
{
    sealed class AccessCommand : CommandBase
    {
        public AccessCommand(DateTime ctime, byte[] key, AccessParams prm)
        {
            // The converted time is cut to a 32-bit int, so it takes exactly 4 bytes in the
            // machine's byte order.
            byte[] ctimeBytes = BitConverter.GetBytes((int)ConvertUtils.ConvertToUnixTime(ctime));

            // The length field counts the key plus 24 bytes for the fixed fields written ahead of
            // it, so a 32-byte key gives 56.
            ushort len = (ushort)(key.Length + 24);
            Data = CreateData(MESSAGE_HEADER_LEN + len);
            PutValue((ushort)0xA009, true);
            PutValue(len, true);

            PutValue((byte)1);

            PutValue(prm.MasterKeyReq);
            PutValue(prm.PinReq);
            PutValue(prm.ButtonReq);
            PutValue((byte)prm.PinMinLength);
            PutValue((byte)prm.PinMaxTries);
            PutValue(byte.MinValue); //reserved
            PutValue(byte.MinValue); //reserved
            PutValue(ctimeBytes);
            PutValue(prm.MasterKeyExpirationPeriod, false);
            PutValue(prm.PinExpirationPeriod, false);
            PutValue(prm.ButtonExpirationPeriod, false);
            PutValue(key);
        }
    }
}
