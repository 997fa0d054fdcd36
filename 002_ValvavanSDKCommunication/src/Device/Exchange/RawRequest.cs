/*
 * A plaintext request that is encrypted with its EncryptionContext only when it is sent, so each
 * call to GetEncryptedRequest, including each busy retry, encrypts it again. Responses are
 * decrypted with the same context and tagged with the request's channel.
 */
using Valvavan.SDK.Communication.Security;
using System;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    sealed class RawRequest : IRequestToDevice
    {
        private readonly byte[] _data;
        readonly byte _channelNo;
        readonly Guid _contextGuid;
        readonly EncryptionContext _encryptionContext;

        public byte ChannelNo => _channelNo;

        public RawRequest(byte[] data, byte channelNo, Guid contextGuid, EncryptionContext encryptionContext)
        {
            _data = data;
            _channelNo = channelNo;
            _contextGuid = contextGuid;
            _encryptionContext = encryptionContext;
        }

        public EncryptedRequest GetEncryptedRequest()
        {
            // The encrypted request keeps the same channel and context id as this one.
            return new EncryptedRequest(_encryptionContext.Encrypt(_data), _channelNo, _contextGuid);
        }

        public MessageBuffer GetDecryptedResponseBuffer(byte[] responseData)
        {
            return new MessageBuffer(_encryptionContext.Decrypt(responseData), _channelNo);
        }
    }
}
