/*
 * Serializable holder for the Result bytes of a device reply.
 */
using Valvavan.SDK.Communication.Command;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    public class DeviceCommandReplyResult
    {
        [System.Text.Json.Serialization.JsonConstructor]
        [Newtonsoft.Json.JsonConstructor]
        public DeviceCommandReplyResult()
        {
        }

        public byte[] ReplyResult { get; set; }

        /// <summary>
        /// Shares the reply's Result array rather than copying it, and returns this so creating and
        /// filling fit in one expression.
        /// </summary>
        public DeviceCommandReplyResult InitFromReplyBase(ReplyBase reply)
        {
            ReplyResult = reply.Result;
            return this;
        }
    }
}
