/*
 * An exception whose default message is read from localized resources in the current culture at
 * the moment it is constructed.
 */
using CyneZa.Localization;

namespace CyneZa.Exceptions
{
    class NotRegisteredPhoneException : Exception
    {
        public NotRegisteredPhoneException() : this(LocalizedResources.Instance["Exception.NotRegisteredPhoneException"])
        {
        }

        public NotRegisteredPhoneException(string message) : base(message)
        {
        }
    }
}
