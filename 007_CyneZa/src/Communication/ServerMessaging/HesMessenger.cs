/*
 * Turns the string traffic of HesMobileConnection into typed objects and back, using Newtonsoft
 * with embedded type names. Each incoming payload arrives as a JsonElement that holds JSON text.
 * Its "$type" name is resolved only against the whitelist in MessageTypesBinder, and the resulting
 * object is raised through MessageReceived. Outgoing objects are written with their simple type
 * name and with byte arrays as Base64. The whitelist starts empty and serves both directions, so
 * incoming messages resolve only for types added with AddTypeToWhitelist.
 */
using CyneZa.Communication.ServerMessaging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyneZa.Communication.ServerMessaging
{
    public class HesMessenger : IHesMessenger
    {
        readonly HesMobileConnection _hesMobileConnection;
        readonly MessageTypesBinder _typesBinder;

        public event EventHandler<object> MessageReceived;

        public HesMessenger(HesMobileConnection hesMobileConnection)
        {
            _hesMobileConnection = hesMobileConnection;
            _hesMobileConnection.MessageReceived += HesMobileConnection_MessageReceived;

            _typesBinder = new MessageTypesBinder { KnownTypes = new List<Type>() };
        }

        private void HesMobileConnection_MessageReceived(object sender, object msg)
        {
            try
            {
                var jsonElement = (JsonElement)msg;

                // GetString expects the element to be a JSON string, because the message body is
                // JSON text nested inside it.
                var jsonString = jsonElement.GetString();

                var receivedMsg = JsonConvert.DeserializeObject(jsonString,
                    new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Objects,
                        SerializationBinder = _typesBinder
                    });

                MessageReceived?.Invoke(this, receivedMsg);
            }
            catch (JsonSerializationException)
            {
                // do nothing
            }
        }

        public async Task SendMessage(string recipientId, object msg)
        {
            var jsonStr = JsonConvert.SerializeObject(msg,
                Formatting.None,
                new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    SerializationBinder = _typesBinder,
                    Converters = new[] { new ByteArrayConverter() }
                });

            await _hesMobileConnection.SendMessage(recipientId, jsonStr);
        }

        public void AddTypeToWhitelist(Type type)
        {
            // Skipping duplicates keeps one entry per type. BindToType matches by simple name with
            // SingleOrDefault, so whitelisted type names must be distinct.
            if (!_typesBinder.KnownTypes.Contains(type))
                _typesBinder.KnownTypes.Add(type);
        }

        public void RemoveTypeFromWhitelist(Type type)
        {
            _typesBinder.KnownTypes.Remove(type);
        }
    }

    internal sealed class MessageTypesBinder : Newtonsoft.Json.Serialization.ISerializationBinder
    {
        public IList<Type> KnownTypes { get; set; }

        public Type BindToType(string assemblyName, string typeName)
        {
            return KnownTypes.SingleOrDefault(t => t.Name == typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // A null assembly name leaves only the simple type name in "$type", which is exactly
            // what BindToType matches on.
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
