/*
 * Reply to the password change; all of its checks come from ReplyBase.
 */
namespace Valvavan.SDK.Communication.Command
{
    sealed class ChangePassReply : ReplyBase
    {
        public ChangePassReply(byte[] data) : base(data)
        {
        }
    }
}
