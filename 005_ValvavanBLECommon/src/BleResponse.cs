/*
 * Holds a reply to a command. It is either built locally as a success or an error, with the
 * encoded packet placed in MessageData. Or it wraps a received BleIncomingMessage, reusing its raw
 * bytes and decoded error fields.
 */
using System;
using System.Text;

namespace Valvavan.BLE.Common
{
    public class BleResponse
    {
        public byte CommandCode { get; set; }
        public bool IsSuccess { get; set; }
        public byte[] MessageData { get; }
        public byte[] Payload { get; } = [];
        public string ErrorMessage { get; set; }
        public uint ErrorCode { get; set; }

        // Constructor for successful response
        public BleResponse(byte commandCode, byte[] payload)
        {
            CommandCode = commandCode;
            IsSuccess = true;
            // A null payload is accepted. The packet builder treats it as empty, and
            // GetPayloadAsString returns an empty string.
            Payload = payload;
            MessageData = BleProtocol.CreateSuccessResponsePacket(CommandCode, Payload);
        }

        // Constructor for error response
        public BleResponse(byte commandCode, uint errorCode, string errorMessage = null)
        {
            CommandCode = commandCode;
            ErrorCode = errorCode;
            IsSuccess = false;
            ErrorMessage = errorMessage;            
            MessageData = BleProtocol.CreateErrorResponsePacket(CommandCode, errorCode, errorMessage);
        }

        public BleResponse(BleIncomingMessage message)
        {
            // Only success or error flagged messages are accepted, and commands throw here.
            if (!message.IsResponse)
            {
                throw new ArgumentException("Message is not a response", nameof(message));
            }
            CommandCode = message.CommandCode;            
            MessageData = message.MessageData;

            if (message.IsErrorResponse)
            {
                IsSuccess = false;
                ErrorCode = message.ErrorCode;
                // For error replies Payload keeps its empty default, and the details live only in
                // ErrorCode and ErrorMessage.
                ErrorMessage = message.ErrorMessage;
            }
            else
            {
                IsSuccess = true;
                ErrorCode = 0;
                ErrorMessage = null;
                Payload = message.Payload;
            }
        }
        public string GetPayloadAsString()
        {
            if (Payload == null || Payload.Length == 0)
                return string.Empty;

            return Encoding.UTF8.GetString(Payload);
        }
    }
}
