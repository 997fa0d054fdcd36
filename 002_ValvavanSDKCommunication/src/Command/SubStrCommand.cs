/*
 * Substring search request: code 0xA9, the table and a reversed argument length, then key, maximum
 * count, offset and UTF-8 length, then the UTF-8 bytes. The length counts bytes, not characters,
 * so "é" adds 2.
 */
using System.Text;

namespace Valvavan.SDK.Communication.Command
{
    sealed class SubStrCommand : CommandBase
    {
        public SubStrCommand(byte tableNo, ushort key, ushort maxCount, ushort ofset, string substr)
        {
            var utf8Substr = Encoding.UTF8.GetBytes(substr);
            int argLen = 4 + 4 + utf8Substr.Length;

            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((byte)0xA9);
            PutValue(tableNo);
            PutValue((ushort)argLen, true);
            PutValue(key, true);
            PutValue(maxCount, true);
            PutValue(ofset, true);
            PutValue((ushort)utf8Substr.Length, true);
            PutValue(utf8Substr);
        }
    }
}
