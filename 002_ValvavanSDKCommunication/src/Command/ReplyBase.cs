using System;

namespace Valvavan.SDK.Communication.Command
{
    /// <summary>
    /// A device reply: a 4-byte header (two code bytes, then the payload length, big-endian)
    /// followed by the payload, padded to the 16-byte block size.
    /// </summary>
    public abstract class ReplyBase
    {
        protected const int REPLY_HEADER_LEN = 4;

        /// <summary>
        /// The payload after the header; null when the reply carries none.
        /// </summary>
        public byte[] Result { get; }

        protected ReplyBase(byte[] data)
        {
            int len = GetValueAsUInt16(data, 2, false);
            if (len > 0)
            {
                Result = new byte[len];
                Array.Copy(data, REPLY_HEADER_LEN, Result, 0, len);
            }
        }

        /// <summary>
        /// Reads two bytes: big-endian, or little-endian when <paramref name="reverse"/> is set.
        /// </summary>
        protected static ushort GetValueAsUInt16(byte[] data, int index, bool reverse)
        {
            return reverse
                ? (ushort)(data[index] | data[index + 1] << 8)
                : (ushort)(data[index] << 8 | data[index + 1]);
        }

        /// <summary>
        /// Reads four bytes: big-endian, or little-endian when <paramref name="reverse"/> is set.
        /// </summary>
        protected static uint GetValueAsUInt32(byte[] data, int index, bool reverse)
        {
            return reverse
                ? (uint)(data[index] | data[index + 1] << 8 | data[index + 2] << 16 | data[index + 3] << 24)
                : (uint)(data[index] << 24 | data[index + 1] << 16 | data[index + 2] << 8 | data[index + 3]);
        }
    }
}
