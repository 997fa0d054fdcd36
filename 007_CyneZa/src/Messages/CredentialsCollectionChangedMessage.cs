/*
 * An empty message type that carries no data; only its type distinguishes it.
 */
namespace CyneZa.Messages
{
    class CredentialsCollectionChangedMessage
    {
    }
}
