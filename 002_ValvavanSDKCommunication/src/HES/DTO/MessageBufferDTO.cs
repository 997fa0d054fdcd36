/*
 * Transfer form of a MessageBuffer carrying its data bytes and channel number; the parameterless
 * constructor leaves both at their defaults.
 */
using Valvavan.SDK.Communication.Device.Exchange;

namespace Valvavan.SDK.Communication.HES.DTO
{
    public class MessageBufferDTO
    {
        public MessageBufferDTO()
        {
        }

        public MessageBufferDTO(MessageBuffer messageBuffer)
        {
            Data = messageBuffer.Data;
            ChannelNo = messageBuffer.ChannelNo;
        }

        public byte[] Data { get; set; }
        public byte ChannelNo { get; set; }
    }
}
