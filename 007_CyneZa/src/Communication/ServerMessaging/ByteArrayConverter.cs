/*
 * Newtonsoft converter that writes byte arrays, and any type assignable to byte[], as Base64
 * strings when outgoing messages are serialized. It only writes: CanRead is false and ReadJson
 * throws.
 */
using Newtonsoft.Json;
using System;

namespace CyneZa.Communication.ServerMessaging
{
    /// <summary>
    /// Used to serialize proto message received from the server
    /// </summary>
    internal sealed class ByteArrayConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var bytesAsBase64 = Convert.ToBase64String((byte[])value);
            // Serializing the string writes a quoted JSON string instead of an array of numbers.
            serializer.Serialize(writer, bytesAsBase64);
        }

        public override bool CanRead => false;

        public override bool CanConvert(Type t)
        {
            return typeof(byte[]).IsAssignableFrom(t);
        }
    }
}
