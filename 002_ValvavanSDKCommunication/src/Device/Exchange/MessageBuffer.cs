/*
 * Immutable pairing of message bytes with the channel number they belong to; the array is held by
 * reference, so later changes made through it are visible.
 */
using Valvavan.SDK.Communication.Utils;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    public sealed class MessageBuffer
    {
        [System.Text.Json.Serialization.JsonConstructor]
        [Newtonsoft.Json.JsonConstructor]
        public MessageBuffer(byte[] data, byte channelNo)
        {
            Data = data;
            ChannelNo = channelNo;
        }

        public byte[] Data { get; }
        public byte ChannelNo { get; }
    }
}
