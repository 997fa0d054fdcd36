/*
 * Builds a 0xA9 substring request: header, then key, maximum count and offset, then the UTF-8
 * substring prefixed by its byte length. A four-byte substring makes argLen 12 and 16 bytes with
 * the header, which needs no padding.
 */
using System.Text;

namespace Valvavan.SDK.Communication.Command
{
    sealed class SubstrStorageCommand : CommandBase
    {
        public SubstrStorageCommand(byte tableNo, ushort key, ushort maxCount, ushort ofset, string substr)
        {
            var substrbytes = Encoding.UTF8.GetBytes(substr);
            int argLen = 4 + 4 + substrbytes.Length;

            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((byte)0xA9);
            PutValue(tableNo);
            PutValue((ushort)argLen, true);
            PutValue(key, true);
            PutValue(maxCount, true);
            PutValue(ofset, true);
            PutValue((ushort)substrbytes.Length, true); // Length for Substring
            PutValue(substrbytes); // Substring
        }
    }

}
