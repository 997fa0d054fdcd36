/*
 * Exchanges objects with a HesMobileConnection as Newtonsoft.Json text carrying a $type name, and
 * raises MessageReceived with each object parsed from incoming text. Reading a typed message
 * succeeds only after its type has been passed to AddTypeToWhitelist, because MessageTypesBinder
 * resolves names solely from that initially empty list; messages it cannot resolve are dropped
 * silently.
 */
using Newtonsoft.Json;

namespace CyneZa.Communication.ServerMessaging
{
    public class HesMessenger : IHesMessenger
    {
        private readonly HesMobileConnection _hesMobileConnection;
        private readonly MessageTypesBinder _typesBinder;

        public event EventHandler<object>? MessageReceived;

        public HesMessenger(HesMobileConnection hesMobileConnection)
        {
            _hesMobileConnection = hesMobileConnection;
            _hesMobileConnection.MessageReceived += HesMobileConnection_MessageReceived;

            _typesBinder = new MessageTypesBinder()
            {
                KnownTypes = new List<Type>()
            };
        }

        private void HesMobileConnection_MessageReceived(object? sender, object msg)
        {
            try
            {
                // Incoming objects must be JsonElements holding a JSON string; any other shape
                // throws an exception that the catch below does not handle.
                var je = (System.Text.Json.JsonElement)msg;
                string message = je.GetString()!;

                // A $type not on the whitelist makes the binder return null, which Newtonsoft
                // reports as JsonSerializationException; text without $type parses to a JObject or
                // a primitive value.
                var obj = JsonConvert.DeserializeObject(message, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = _typesBinder
                });

                MessageReceived?.Invoke(this, obj);
            }
            catch (JsonSerializationException)
            {
                // message not recognized, ignore it
                return;
            }
        }

        public async Task SendMessage(string recipientId, object msg)
        {
            // Declaring the root as object makes Auto write $type for the message's runtime class.
            string json = JsonConvert.SerializeObject(msg, typeof(object), Formatting.None, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = _typesBinder,
                Converters = new[] { new ByteArrayConverter() }
            });
            await _hesMobileConnection.SendMessage(recipientId, json);
        }

        public void AddTypeToWhitelist(Type type)
        {
            // Keeps duplicates out, since BindToType's SingleOrDefault throws when two entries
            // match.
            if (!_typesBinder.KnownTypes.Contains(type))
            {
                _typesBinder.KnownTypes.Add(type);
            }
        }

        public void RemoveTypeFromWhitelist(Type type)
        {
            _typesBinder.KnownTypes.Remove(type);
        }
    }

    internal sealed class MessageTypesBinder : Newtonsoft.Json.Serialization.ISerializationBinder
    {
        public IList<Type> KnownTypes { get; set; }

        public Type BindToType(string? assemblyName, string typeName)
        {
            // Matches by simple name only, so the assembly and namespace in $type are ignored.
            return KnownTypes.SingleOrDefault(t => t.Name == typeName);
        }

        public void BindToName(Type serializedType, out string? assemblyName, out string? typeName)
        {
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }

    internal sealed class ByteArrayConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes a byte array as one Base64 string, so new byte[] { 1, 2, 3 } becomes "AQID".
            string base64 = System.Convert.ToBase64String((byte[])value);
            serializer.Serialize(writer, base64);
        }

        public override bool CanRead => false;

        public override bool CanConvert(Type t)
        {
            return typeof(byte[]).IsAssignableFrom(t);
        }
    }
}
