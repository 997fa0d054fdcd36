/*
 * Defines a bool-valued message and a helper that broadcasts it. Notify always sends true through
 * the default WeakReferenceMessenger, so recipients registered there for this type receive it.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace CyneZa.Messages
{
    class SSOAccountsVisibilityChangedMessage : ValueChangedMessage<bool>
    {
        public SSOAccountsVisibilityChangedMessage(bool value) : base(value)
        {
        }
    }

    static class SSOAccountsVisibilityNotifier
    {
        public static void Notify()
        {
            WeakReferenceMessenger.Default.Send(new SSOAccountsVisibilityChangedMessage(true));
        }
    }
}
