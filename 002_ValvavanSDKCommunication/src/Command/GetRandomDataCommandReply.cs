/*
 * Accepts a reply whose first two bytes read 0xA03F and exposes its payload unchanged as
 * RandomData. Any other reply throws WrongReplyData.
 */
namespace Valvavan.SDK.Communication.Command
{
    public class GetRandomDataCommandReply : ReplyBase
    {
        public byte[] RandomData { get; }

        public GetRandomDataCommandReply(byte[] data) : base(data)
        {
            ushort firstTwoBytes = GetValueAsUInt16(data, 0, false);

            if (firstTwoBytes != 0xA03F)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            RandomData = Result;
        }
    }
}
