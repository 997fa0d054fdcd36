/*
 * Wraps the reply to the access command; all parsing and checks come from ReplyBase.
 */
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;

namespace Valvavan.SDK.Communication.Command
{
    public sealed class AccessReply : ReplyBase
    {
        public AccessReply(byte[] data)
            : base(data)
        {
        }
    }
}
