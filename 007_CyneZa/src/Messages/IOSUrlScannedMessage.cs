/*
 * A message that carries a scanned URL string as its Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CyneZa.Messages
{
    public class IOSUrlScannedMessage : ValueChangedMessage<string>
    {
        public IOSUrlScannedMessage(string value) : base(value)
        {
        }
    }
}
