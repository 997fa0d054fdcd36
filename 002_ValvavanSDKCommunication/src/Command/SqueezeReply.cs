/*
 * The squeeze reply carries no fields and only requires the leading bytes 0xA0 0x02.
 */
namespace Valvavan.SDK.Communication.Command
{
    public sealed class SqueezeReply : ReplyBase
    {
        public SqueezeReply(byte[] data) : base(data)
        {
            if (data[0] != 0xA0 || data[1] != 0x02)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);
        }
    }
}
