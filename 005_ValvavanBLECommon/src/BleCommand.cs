/*
 * Represents one command, either built locally or rebuilt from a received message, and lets
 * callers wait for its reply. It turns itself into bytes through BleProtocol.CreateCommandPacket.
 * A completion source is created only when a reply is expected. SetResponse or SetError completes
 * it, and GetResponse returns the stored reply or waits on the source.
 */
using System;
using System.Threading.Tasks;

namespace Valvavan.BLE.Common
{
    public class BleCommand
    {
        /// <summary>
        /// Stays null for commands that expect no reply, so GetResponse throws for them unless a
        /// response was already stored.
        /// </summary>
        private readonly TaskCompletionSource<BleResponse> _responseCompletionSource;
        private BleResponse _response;

        public byte CommandCode { get; protected set; }
        public bool IsResponseExpected { get; protected set; }
        public byte[] Payload { get; protected set; } = [];

        protected BleCommand(byte commandCode, bool isResponseExpected)
        {
            CommandCode = commandCode;
            IsResponseExpected = isResponseExpected;

            if (IsResponseExpected)
            {
                _responseCompletionSource = new TaskCompletionSource<BleResponse>();
            }
        }

        public BleCommand(BleIncomingMessage message)
        {
            CommandCode = message.CommandCode;
            IsResponseExpected = message.IsResponseExpected;
            Payload = message.Payload;

            if (IsResponseExpected)
            {
                _responseCompletionSource = new TaskCompletionSource<BleResponse>();
            }
        }

        public byte[] CreateMessageData()
        {
            // Create command packet with payload
            return BleProtocol.CreateCommandPacket(CommandCode, IsResponseExpected, Payload);            
        }        

        public void SetResponse(BleResponse response)
        {
            // The reply is stored before the source completes, so a later GetResponse returns it
            // at once. TrySetResult ignores a second reply, but _response is still overwritten.
            _response = response;
            _responseCompletionSource?.TrySetResult(response);
        }

        public void SetError(uint errorCode, string message)
        {
            // Builds a full error response packet, so errors reach waiting callers the same way as
            // real replies.
            var r = new BleResponse(CommandCode, errorCode, message);
            SetResponse(r);
        }

        public async Task<BleResponse> GetResponse()
        {
            if (_response != null)
            {
                return _response;
            }

            if (_responseCompletionSource == null)
            {
                throw new InvalidOperationException("Response completion source is not initialized");
            }

            return await _responseCompletionSource.Task;
        }
    }
}
