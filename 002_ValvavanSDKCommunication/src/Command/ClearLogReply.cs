/*
 * Reply to clearing the log, with one extra check on top of ReplyBase.
 */
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;
using Valvavan.SDK.Communication.Connection;

namespace Valvavan.SDK.Communication.Command
{
    public sealed class ClearLogReply : ReplyBase
    {
        public ClearLogReply(byte[] data)
            : base(data)
        {
            // After ReplyBase has run, the first two bytes must be 0xA0 and then 0x02; otherwise
            // WrongReplyData is thrown.
            if (data[0] != 0xA0 || data[1] != 0x02)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);
        }
    }
}
