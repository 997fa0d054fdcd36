/*
 * Sends and receives messages over SignalRClientConnection as TransferDataObject envelopes, each
 * holding the sender's connection id, a System.Text.Json payload and the type's full name. The
 * receiver looks that name up in the assembly that defines ISharedMessage, so both ends agree only
 * on types from that assembly.
 */
using Valvavan.SharedMessages;
using CyneZa.Modules.SignalRSdkConnection;
using System;
using System.Threading.Tasks;

namespace CyneZa.Communication.ServerMessaging
{
    internal class ServerMessenger : IServerMessenger
    {
        readonly SignalRClientConnection _connection;

        public event EventHandler<object> MessageReceived;

        public ServerMessenger(SignalRClientConnection signalRClientConnection)
        {
            _connection = signalRClientConnection;
            _connection.MessageReceived += Connection_MessageReceived;
        }

        private void Connection_MessageReceived(object sender, TransferDataObject e)
        {
            var thisAssembly = System.Reflection.Assembly.GetAssembly(typeof(ISharedMessage));
            var thisAssemblyName = thisAssembly.GetName();
            var type = Type.GetType($"{e.DataType},{thisAssemblyName}");
            var msg = System.Text.Json.JsonSerializer.Deserialize(e.SerializedData, type);
            // A payload of JSON null deserializes to null and is dropped; the event passes on the
            // original sender, not this messenger.
            if (msg is not null)
                MessageReceived?.Invoke(sender, msg);
        }

        public async Task SendMessage(string recipientId, object msg, Type type)
        {
            var serialized = System.Text.Json.JsonSerializer.Serialize(msg, type);
            var dataType = type.FullName;
            await _connection.SendMessage(recipientId, new TransferDataObject(_connection.GetConnectionId(), serialized, dataType));
        }
    }
}
