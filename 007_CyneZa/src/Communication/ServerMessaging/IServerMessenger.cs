/*
 * Internal messenger that sends with an explicit message type and raises received messages.
 */
namespace CyneZa.Communication.ServerMessaging;

internal interface IServerMessenger
{
    event EventHandler<object>? MessageReceived;

    Task SendMessage(string recipientId, object message, Type messageType);
}
