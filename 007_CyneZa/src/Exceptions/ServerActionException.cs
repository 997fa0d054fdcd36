/*
 * An exception for server-reported errors that keeps the error code separately and also prefixes
 * it to the message.
 */
namespace CyneZa.Exceptions
{
    public class ServerActionException : Exception
    {
        public string ErrorCode { get; set; }

        public ServerActionException()
        {
        }

        /// <summary>
        /// For example, code "42" with message "Bad" gives the message "(42) Bad".
        /// </summary>
        public ServerActionException(string errorCode, string message) : base($"({errorCode}) {message}")
        {
            ErrorCode = errorCode;
        }
    }
}
