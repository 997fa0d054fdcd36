/*
 * Lookup request: code 0xA8 and the table, then a reversed length, key, maximum count, offset and
 * pattern length, then the raw pattern bytes. A 5-byte pattern gives 13 argument bytes, 17 with
 * the header, padded to 32.
 */
namespace Valvavan.SDK.Communication.Command
{
    sealed class LookupStorageCommand : CommandBase
    {
        public LookupStorageCommand(byte tableNo, ushort key, ushort maxCount, ushort ofset, byte[] data)
        {
            int argLen = 4 + 4 + data.Length;

            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((byte)0xA8);
            PutValue(tableNo);
            PutValue((ushort)argLen, true);
            PutValue(key, true);
            PutValue(maxCount, true);
            PutValue(ofset, true);
            PutValue((ushort)data.Length, true);
            PutValue(data);
        }
    }
}
