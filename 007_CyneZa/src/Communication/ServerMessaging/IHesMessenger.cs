/*
 * Messenger contract that filters by a type whitelist, raises received messages and sends to one
 * recipient id.
 */
namespace CyneZa.Communication.ServerMessaging;

public interface IHesMessenger
{
    event EventHandler<object>? MessageReceived;

    void AddTypeToWhitelist(Type type);
    void RemoveTypeFromWhitelist(Type type);
    Task SendMessage(string recipientId, object msg);
}
