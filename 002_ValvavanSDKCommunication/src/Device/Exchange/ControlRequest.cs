/*
 * Serializable wrapper around raw request bytes; the constructor attributes let both
 * System.Text.Json and Newtonsoft.Json build it through the data parameter.
 */
using System.Runtime.InteropServices.ComTypes;
using System.Text.Json.Serialization;
using Newtonsoft.Json;


namespace Valvavan.SDK.Communication.Device.Exchange
{
    public sealed class ControlRequest
    {
        [System.Text.Json.Serialization.JsonConstructor]
        [Newtonsoft.Json.JsonConstructor]
        public ControlRequest(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
