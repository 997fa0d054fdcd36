/*
 * Builds outgoing command frames. A subclass constructor first sizes Data with CreateData or
 * CreateBootData, then calls PutValue overloads in order. Each call writes at a shared cursor that
 * starts at zero and advances by the bytes written, so the header comes first and the arguments
 * follow.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvavan.SDK.Communication.Command
{
    public abstract class CommandBase
    {
        protected const int MESSAGE_HEADER_LEN = 4;
       
        private int _dataIndex = 0;
        public byte[] Data { get; protected set; }

        /// <summary>
        /// Rounds len up to a multiple of 16, leaving the padding bytes zero: 6 gives p = 6 and 16
        /// bytes, 16 stays 16, and 0 stays 0.
        /// </summary>
        protected byte[] CreateData(int len)
        {
            // padding to block size 16
            int p = len % 16;
            if (p > 0)
                len = len + 16 - p;

            return new byte[len];
        }

        protected byte[] CreateBootData(int len)
        {
            return new byte[len];
        }

        protected void PutValue(int value, bool reverse = false)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            // Reverse flips BitConverter's host-order bytes, so on a little-endian host 0xA004 is
            // written as A0 04.
            if (reverse)
                Array.Reverse(bytes);

            Buffer.BlockCopy(bytes, 0, Data, _dataIndex, bytes.Length);
            _dataIndex += 4;
        }

        protected void PutValue(ushort value, bool reverse = false)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (reverse)
                Array.Reverse(bytes);
            Buffer.BlockCopy(bytes, 0, Data, _dataIndex, bytes.Length);
            _dataIndex += 2;
        }

        protected void PutValue(byte value)
        {
            Data[_dataIndex] = value;
            _dataIndex += 1;
        }

        protected void PutValue(byte[] value)
        {
            Buffer.BlockCopy(value, 0, Data, _dataIndex, value.Length);
            _dataIndex += value.Length;
        }
    }
}
