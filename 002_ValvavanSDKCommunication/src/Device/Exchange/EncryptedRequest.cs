/*
 * A request that the queue sends exactly as given: it is its own encrypted form, and its responses
 * come back without decryption, tagged with its channel.
 */
using System;
using System.Text.Json.Serialization;
using Valvavan.SDK.Communication.Utils;
using Newtonsoft.Json;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    public sealed class EncryptedRequest : IRequestToDevice
    {
        [System.Text.Json.Serialization.JsonConstructor]
        [Newtonsoft.Json.JsonConstructor]
        public EncryptedRequest(MessageBuffer buffer, Guid contextGuid)
        {
            Buffer = buffer;
            ContextGuid = contextGuid;
        }

        /// <summary>
        /// Convenience constructor that wraps the bytes and the channel number in a new
        /// MessageBuffer.
        /// </summary>
        public EncryptedRequest(byte[] data, byte channelNo, Guid contextGuid)
        {
            Buffer = new MessageBuffer(data, channelNo);
            ContextGuid = contextGuid;
        }

        public MessageBuffer Buffer { get; }
        public Guid ContextGuid { get; }

        public byte ChannelNo => Buffer.ChannelNo;

        public EncryptedRequest GetEncryptedRequest()
        {
            return this;
        }

        /// <summary>
        /// Only wraps the response bytes; the channel comes from this request, not from the
        /// response.
        /// </summary>
        public MessageBuffer GetDecryptedResponseBuffer(byte[] responseData)
        {
            return new MessageBuffer(responseData, Buffer.ChannelNo);
        }
    }
}
