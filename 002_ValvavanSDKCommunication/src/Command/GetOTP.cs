/*
 * Requests an OTP for a table and key with code 0xA014 and argument length 4. Once the reply's
 * first two bytes read 0xA015, its payload becomes Otp. Table and key are cut to 16 bits, so 65536
 * becomes 0.
 */
namespace Valvavan.SDK.Communication.Command
{
    public class GetOtpReply : ReplyBase
    {
        public byte[] Otp { get; }

        public GetOtpReply(byte[] data) : base(data)
        {
            ushort firstTwoBytes = GetValueAsUInt16(data, 0, false);

            if (firstTwoBytes != 0xA015)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            Otp = Result;
        }
    }

    sealed class GetOtpCommand : CommandBase
    {
        public GetOtpCommand(int table, int key)
        {
	        const int ARG_LEN = 4;
            Data = CreateData(MESSAGE_HEADER_LEN + ARG_LEN);
            PutValue((ushort)0xA014, true);
            PutValue((ushort)ARG_LEN, true);
			PutValue((ushort)table, true);
			PutValue((ushort)key, true);
		}
    }
}
