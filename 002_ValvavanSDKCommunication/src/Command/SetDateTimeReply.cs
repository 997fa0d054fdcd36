/*
 * Date-time reply check: the data must begin with 0xA0 0x02, else WrongReplyData is thrown.
 */
namespace Valvavan.SDK.Communication.Command
{
    sealed class SetDateTimeReply : ReplyBase
    {
        public SetDateTimeReply(byte[] data) : base(data)
        {
            if (data[0] != 0xA0 || data[1] != 0x02)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);
        }
    }
}
