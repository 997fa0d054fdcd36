/*
 * An exception whose message is looked up from localized resources by key.
 */
using CyneZa.Localization;

namespace CyneZa.Exceptions
{
    class LocalizationException : Exception
    {
        public LocalizationException(string messageKey) : base(ResolveMessage(messageKey))
        {
        }

        /// <summary>
        /// The lookup order is the resource for the key, then the "Exception.Generic" resource,
        /// then the raw key itself, so the message is never empty as long as the key is not.
        /// </summary>
        static string ResolveMessage(string messageKey)
        {
            var message = LocalizedResources.Instance[messageKey];
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            var fallbackMessage = LocalizedResources.Instance["Exception.Generic"];
            if (string.IsNullOrEmpty(fallbackMessage))
            {
                return messageKey;
            }

            return fallbackMessage;
        }
    }
}
