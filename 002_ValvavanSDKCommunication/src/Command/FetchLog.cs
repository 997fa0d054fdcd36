/*
 * Log fetch pairs a four-byte request with code 0xA0FB and a reply accepted only when its first
 * two bytes are 0xA0 and 0xFD. Any other reply throws WrongReplyData.
 */
namespace Valvavan.SDK.Communication.Command
{
    public sealed class FetchLogReply : ReplyBase
    {
        public FetchLogReply(byte[] data) : base(data)
        {
            if (data[0] != 0xA0 || data[1] != 0xFD)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);
        }
    }

    sealed class FetchLogCommand : CommandBase
    {

        public FetchLogCommand()
        {
            Data = CreateData(MESSAGE_HEADER_LEN);
            PutValue((ushort)0xA0FB, true);
        }
    }
}
