/*
 * Requests the access profile with code 0xA018. The reply's first two bytes must read 0xA019, and
 * the rest is decoded into AccessParams and the device clock. Result bytes 1 to 3 hold flag sets
 * for master key, PIN and button, bytes 4 and 5 hold the PIN minimum length and try limit, and
 * 32-bit values follow from offset 8.
 */
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;

namespace Valvavan.SDK.Communication.Command
{
    public sealed class GetAccessProfileReply : ReplyBase
    {
        public uint DeviceTime { get; }
        public AccessParams AccessParams { get; } = new AccessParams();

        public GetAccessProfileReply(byte[] data) : base(data)
        {
            ushort firstTwoBytes = GetValueAsUInt16(data, 0, false);

            if (firstTwoBytes != 0xA019)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            // For each of the three flag bytes, GetBit indexes 0, 1 and 2 map to Bond, Channel and
            // Connect.
            AccessParams.MasterKey_Bond = Result[1].GetBit(0);
            AccessParams.MasterKey_Channel = Result[1].GetBit(1);
            AccessParams.MasterKey_Connect = Result[1].GetBit(2);

            AccessParams.Pin_Bond = Result[2].GetBit(0);
            AccessParams.Pin_Channel = Result[2].GetBit(1);
            AccessParams.Pin_Connect = Result[2].GetBit(2);

            AccessParams.Button_Bond = Result[3].GetBit(0);
            AccessParams.Button_Channel = Result[3].GetBit(1);
            AccessParams.Button_Connect = Result[3].GetBit(2);

            AccessParams.PinMinLength = Result[4];
            AccessParams.PinMaxTries = Result[5];

            DeviceTime = GetValueAsUInt32(Result, 8, true);

            // The expiration periods at offsets 12, 16 and 20 are cast from uint to int, so values
            // above int.MaxValue become negative.
            AccessParams.MasterKeyExpirationPeriod = (int)GetValueAsUInt32(Result, 12, true);
            AccessParams.PinExpirationPeriod = (int)GetValueAsUInt32(Result, 16, true);
            AccessParams.ButtonExpirationPeriod = (int)GetValueAsUInt32(Result, 20, true);
        }
    }

    sealed class GetAccessProfileCommand : CommandBase
    {
        public GetAccessProfileCommand()
        {
            Data = CreateData(MESSAGE_HEADER_LEN);
            PutValue((ushort)0xA018, true);
        }
    }
}
