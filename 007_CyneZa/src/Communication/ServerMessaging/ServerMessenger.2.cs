/*
 * Sends and receives messages over a SignalRClientConnection inside TransferDataObject envelopes,
 * using System.Text.Json and each message's full type name to rebuild objects on arrival.
 */
namespace CyneZa.Communication.ServerMessaging
{
    internal class ServerMessenger : IServerMessenger
    {
        private readonly SignalRClientConnection _connection;

        public event EventHandler<object> MessageReceived;

        public ServerMessenger(SignalRClientConnection signalRClientConnection)
        {
            _connection = signalRClientConnection;
            _connection.MessageReceived += Connection_MessageReceived;
        }

        private void Connection_MessageReceived(object? sender, TransferDataObject e)
        {
            var asm = System.Reflection.Assembly.GetAssembly(typeof(Valvavan.SharedMessages.ISharedMessage));
            var asmName = asm.GetName();

            // Qualifies DataType with the assembly that defines ISharedMessage; a type outside it
            // yields null, and Deserialize then throws ArgumentNullException.
            var type = Type.GetType($"{e.DataType},{asmName}");

            var obj = System.Text.Json.JsonSerializer.Deserialize(e.SerializedData, type!);

            // A JSON null payload deserializes to null and raises no event.
            if (obj != null)
            {
                MessageReceived?.Invoke(sender, obj);
            }
        }

        public async Task SendMessage(string recipientId, object message, Type messageType)
        {
            var messageStr = System.Text.Json.JsonSerializer.Serialize(message, messageType);
            // This full name is what the receiving handler turns back into a type.
            var typeName = messageType.FullName;

            await _connection.SendMessage(recipientId, new TransferDataObject(_connection.GetConnectionId(), messageStr!, typeName!));
        }
    }
}
