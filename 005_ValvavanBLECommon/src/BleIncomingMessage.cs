/*
 * Parses one received packet through BleProtocol.ParseCommandPacket and keeps the raw bytes,
 * header fields and payload. The message counts as complete only when the payload byte count
 * equals the header length. Only then is Payload set and, for error responses, the error code and
 * message decoded. The flag properties mask the low two bits to tell command, success and error
 * apart. Bit 0x04 marks that a reply is expected.
 */
using System;
using System.Collections.Generic;

namespace Valvavan.BLE.Common
{
    public class BleIncomingMessage
    {
        /// <summary>
        /// Collects payload bytes so their count can be checked against the header length.
        /// </summary>
        private readonly List<byte> _payloadBuffer = new();
        private int _receivedDataSize;

        public bool IsComplete { get; private set; }
        public byte[] MessageData { get; private set; } = [];
        public byte[] Payload { get; private set; } = [];
        public byte Flags { get; private set; }
        public ushort Length { get; private set; }
        public byte CommandCode { get; private set; }

        // Add convenience properties
        public bool IsCommand => (Flags & 0x03) == BleProtocol.FLAG_COMMAND;
        public bool IsSuccessResponse => (Flags & 0x03) == BleProtocol.FLAG_SUCCESS_RESPONSE;
        public bool IsErrorResponse => (Flags & 0x03) == BleProtocol.FLAG_ERROR_RESPONSE;
        public bool IsResponse => IsSuccessResponse || IsErrorResponse;
        public bool IsResponseExpected => (Flags & BleProtocol.FLAG_RESPONSE_EXPECTED) != 0;

        public uint ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public BleIncomingMessage(byte[] data)
        {
            MessageData = data ?? throw new ArgumentNullException(nameof(data), "Data cannot be null");
            var (flags, length, commandCode, payload) = BleProtocol.ParseCommandPacket(data);

            Flags = flags;
            Length = length;
            CommandCode = commandCode;
            _payloadBuffer.AddRange(payload);
            _receivedDataSize = data.Length;

            // Example: a header length of 3 with 5 bytes after the header throws. With 2 bytes the
            // message is left incomplete and Payload stays empty.
            if (_payloadBuffer.Count > length)
            {
                throw new ArgumentException(
                    $"Received more data than expected. Expected: {length}, Received: {_payloadBuffer.Count}");
            }

            IsComplete = _payloadBuffer.Count == length;
            if (IsComplete)
            {
                Payload = _payloadBuffer.ToArray();
                ParsePayload();
            }
        }

        public void AppendData(byte[] data)
        {
        }

        private void ParsePayload()
        {
            // Only error responses have a structured payload. Fewer than 4 bytes cannot hold the
            // error code, so code 0 and a placeholder message are used.
            if (IsErrorResponse)
            {
                if (Payload.Length >= 4)
                {
                    var (errorCode, errorMessage) = BleProtocol.ParseErrorPayload(Payload);
                    ErrorCode = errorCode;
                    ErrorMessage = errorMessage;
                }
                else
                {
                    ErrorCode = 0;
                    ErrorMessage = "Unknown error";
                }
            }
        }
    }
}
