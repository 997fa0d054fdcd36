/*
 * Enumerate-storage request: code 0xA7, the table number and argument length 4, then the starting
 * key and the maximum count, each byte-reversed. The eight bytes are padded to 16.
 */
namespace Valvavan.SDK.Communication.Command
{
    sealed class EnumStorageCommand : CommandBase
    {
        public EnumStorageCommand(byte tableNo, ushort key, ushort maxCount)
        {
            const int ARG_LEN = 4;

            Data = CreateData(MESSAGE_HEADER_LEN + ARG_LEN);
            PutValue((byte)0xA7);
            PutValue(tableNo);
            PutValue((ushort)ARG_LEN, true);
            PutValue(key, true);
            PutValue(maxCount, true);
        }
    }
}
