/*
 * Confirm command frame: code 0xA00C, argument length 2, then the timeout in seconds, so six bytes
 * are padded to 16. ConfirmReply adds no checks of its own.
 */
namespace Valvavan.SDK.Communication.Command
{
    public class ConfirmReply : ReplyBase
    {
        public ConfirmReply(byte[] data) : base(data)
        {
        }
    }

    sealed class ConfirmCommand : CommandBase
    {
        public ConfirmCommand(ushort timeoutSec)
        {
            const int ARG_LEN = 2;
            Data = CreateData(MESSAGE_HEADER_LEN + ARG_LEN);
            PutValue((ushort)0xA00C, true);
            PutValue((ushort)ARG_LEN, true);
            PutValue(timeoutSec);
        }
    }
}
