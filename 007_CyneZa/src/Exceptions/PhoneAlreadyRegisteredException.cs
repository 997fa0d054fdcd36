using CyneZa.Localization;

namespace CyneZa.Exceptions
{
    class PhoneAlreadyRegisteredException : Exception
    {
        /// <summary>
        /// The resource key is used exactly as spelled. If the key is missing, the message comes
        /// from a null lookup result.
        /// </summary>
        public PhoneAlreadyRegisteredException() : this(LocalizedResources.Instance["PhoneAlreadyRegisteredeException.Message"])
        {
        }

        public PhoneAlreadyRegisteredException(string message) : base(message)
        {
        }
    }
}
