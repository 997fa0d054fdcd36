/*
 * Builds a request to delete keys from one storage table and parses the reply that lists keys. The
 * command writes code 0xA6, the table number, a byte-reversed length of two bytes per key, and
 * then each key byte-reversed.
 */
using System;
using System.Collections.Generic;

namespace Valvavan.SDK.Communication.Command
{
    public class DeleteStorageReply : ReplyBase
    {
        public byte Table { get; }
        public List<ushort> Keys { get; } = new List<ushort>();

        public DeleteStorageReply(byte[] data) : base(data)
        {
            if (data[0] != 0xA0 && data[1] != 0x02)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            Table = data[1];

            if (Result != null)
            {
                // Two bytes make one key, so an odd trailing byte is ignored, and a null Result
                // leaves Keys empty.
                int count = Result.Length / 2;

                for (int i = 0; i < count; i++)
                {
                    ushort key = GetValueAsUInt16(Result, i * 2, false);

                    Keys.Add(key);
                }
            }
        }
    }

    sealed class DeleteStorageCommand : CommandBase
    {
        public DeleteStorageCommand(byte tableNo, params ushort[] keys)
        {
            foreach (var key in keys)
            {
                // Keys are unsigned, so this rejects only zero, before any buffer is allocated.
                if (key <= 0)
                    throw new ArgumentOutOfRangeException("keys", "Key must be greater than 0");
            }

            ushort arg_len = (ushort)(keys.Length * 2);

            Data = CreateData(MESSAGE_HEADER_LEN + arg_len);
            PutValue((byte)0xA6);
            PutValue(tableNo);
            PutValue(arg_len, true);

            foreach (var key in keys)
            {
                PutValue(key, true);
            }
        }
    }
}
