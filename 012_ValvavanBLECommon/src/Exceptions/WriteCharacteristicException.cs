using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when writing to a BLE characteristic fails
    /// </summary>
    public class WriteCharacteristicException : Exception
    {
        /// <summary>
        /// Error code if available, -1 when not specified
        /// </summary>
        public int ErrorCode { get; }

        public WriteCharacteristicException() : base("Failed to write characteristic")
        {
            // -1 marks that no error code was supplied.
            ErrorCode = -1;
        }

        public WriteCharacteristicException(string message) : base(message)
        {
            ErrorCode = -1;
        }

        /// <summary>
        /// The given code is stored unchanged.
        /// </summary>
        public WriteCharacteristicException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
