/*
 * An exception for a failed API request that can also record the server URL and HTTP status.
 */
using System.Net;

namespace CyneZa.Exceptions
{
    class HesApiRequestFailedException : Exception
    {
        public HesApiRequestFailedException()
        {
        }

        public HesApiRequestFailedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Chains to the message constructor. The other constructors leave ServerUrl null and
        /// HttpStatusCode at 0.
        /// </summary>
        public HesApiRequestFailedException(string serverUrl, string message, HttpStatusCode httpStatusCode) : this(message)
        {
            ServerUrl = serverUrl;
            HttpStatusCode = httpStatusCode;
        }

        public string ServerUrl { get; }

        public HttpStatusCode HttpStatusCode { get; }
    }
}
