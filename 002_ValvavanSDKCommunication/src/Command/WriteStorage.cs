/*
 * Writes one or more records to a storage table and reads back the keys the device reports. The
 * command sends code 0xA5, the table and the total argument length. For each record it then sends
 * a reversed key, a reversed data length and the data. The single-record constructor wraps its
 * arguments in a StorageRecord.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvavan.SDK.Communication.Command
{
    public class WriteStorageReply : ReplyBase
    {
        public byte Table { get; }
        public List<ushort> Keys { get; } = new List<ushort>();

        public WriteStorageReply(byte[] data) : base(data)
        {
            if (data[0] != 0xAE)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            Table = data[1];

            // A null or one-byte Result gives count 0 and throws StorageWriteError, so a
            // successful reply always lists at least one key.
            int count = Result?.Length / 2 ?? 0;

            if (count <= 0)
                throw new ValvavanException(ValvavanErrorCode.StorageWriteError);

            for (int i = 0; i < count; i++)
            {
                ushort key = GetValueAsUInt16(Result, i * 2, false);

                Keys.Add(key);
            }
        }
    }

    sealed class WriteStorageCommand : CommandBase
    {
        public WriteStorageCommand(byte tableNo, ushort key, byte[] data)
            : this(tableNo, new StorageRecord { Key = key, Data = data })
        {
        }

        public WriteStorageCommand(byte tableNo, params StorageRecord[] storageRecords)
        {
            // Each record adds 4 bytes for key and length, so records of 3 and 5 data bytes give
            // 16.
            int argLen = storageRecords.Sum(sr => sr.Data.Length + 4);

            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((byte)0xA5);
            PutValue(tableNo);
            PutValue((ushort)argLen, true);
            foreach (var record in storageRecords)
            {
                PutValue(record.Key, true);
                PutValue((ushort)record.Data.Length, true);
                PutValue(record.Data);
            }
        }
    }
}
