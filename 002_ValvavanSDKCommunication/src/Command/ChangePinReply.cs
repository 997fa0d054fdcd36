/*
 * Reply to the PIN change; all of its handling comes from ReplyBase.
 */
using Valvavan.SDK.Communication.Security;

namespace Valvavan.SDK.Communication.Command
{
    class ChangePinReply : ReplyBase
    {
        public ChangePinReply(byte[] data) : base(data)
        {
        }
    }
}
