/*
 * Reads records by key from a storage table. ReadStorageCommand sends code 0xA4, the table and a
 * list of byte-reversed keys. ReadStorageReply splits the payload into key, length and data
 * records, and StorageRecord offers those bytes as text or little-endian integers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Valvavan.SDK.Communication.Command
{
    public struct StorageRecord
    {
        public ushort Key { get; set; }
        public byte[] Data { get; set; }

        public string StringData
        {
            get
            {
                return System.Text.Encoding.UTF8.GetString(Data);
            }
        }

        public ushort UInt16Data
        {
            get
            {
                // Data[0] is the low byte, so {0x34, 0x12} gives 0x1234, and fewer than two bytes
                // throws.
                return (ushort)((Data[1] << 8) | (Data[0]));
            }
        }

        public uint UInt32Data
        {
            get
            {
                return (uint)(Data[3] << 24 | Data[2] << 16 | Data[1] << 8 | Data[0]);
            }
        }
    }

    public class ReadStorageReply : ReplyBase
    {
        public byte Table { get; }
        public bool HasData => Records.Count > 0;
        public ushort LastKey { get; private set; } = 0;
        public List<StorageRecord> Records { get; } = new List<StorageRecord>();

        public ReadStorageReply(byte[] data) : base(data)
        {
            // Only the first byte is checked, since the second byte is the table number.
            if (data[0] != 0xAF)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            Table = data[1];

            int pos = 0;
            if (Result != null)
            {
                // Each record is a 2-byte key, a 2-byte length and that many data bytes, so a
                // 3-byte record moves pos by 7, and LastKey ends as the last record's key.
                while (pos < Result.Length)
                {
                    ushort key = GetValueAsUInt16(Result, pos, false);
                    ushort arg_len = GetValueAsUInt16(Result, pos + 2, false);

                    // A length that runs past the end of the payload throws instead of copying out
                    // of range.
                    if (arg_len > Result.Length - pos - 4)
                        throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

                    byte[] args = new byte[arg_len];
                    Array.Copy(Result, pos + 4, args, 0, arg_len);

                    StorageRecord record = new StorageRecord { Key = key, Data = args };

                    Records.Add(record);
                    LastKey = key;

                    pos += (arg_len + 4);
                }
            }
        }
    }

    sealed class ReadStorageCommand : CommandBase
    {
        public ReadStorageCommand(byte tableNo, params ushort[] keys)
        {
            int argLen = 2 * keys.Length;
            Data = CreateData(MESSAGE_HEADER_LEN + argLen);
            PutValue((byte)0xA4);
            PutValue(tableNo);
            PutValue((ushort)argLen, true);
            foreach (var key in keys)
            {
                PutValue(key, true);
            }
        }
    }
}
