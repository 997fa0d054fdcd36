/*
 * Reply to the passphrase check; it adds nothing beyond what ReplyBase does with the data.
 */
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Device;
using Valvavan.SDK.Communication.Utils;

namespace Valvavan.SDK.Communication.Command
{
    public class CheckPassphraseReply : ReplyBase
    {
        public CheckPassphraseReply(byte[] data)
            : base(data)
        {
        }
    }
}
