/*
 * Base for boot-mode replies: construction throws a boot error carrying the second byte unless
 * that byte is 0xA5.
 */
using Valvavan.SDK.Communication.Connection;
using Valvavan.SDK.Communication.Device;

namespace Valvavan.SDK.Communication.Command
{
    abstract class BootReplyBase
    {
        public BootReplyBase(byte[] data)
        {
            if (data[1] != 0xA5)
                ValvavanException.ThrowBootError(data[1]);
        }

        public byte[] Result { get; }
    }
}
