/*
 * An exception type that carries an optional message and no other data.
 */
namespace CyneZa.Exceptions
{
    class CryptographicNativeException : Exception
    {
        public CryptographicNativeException()
        {
        }

        public CryptographicNativeException(string message) : base(message)
        {
        }
    }
}
