/*
 * An exception type that carries an optional message and no other data.
 */
namespace CyneZa.Exceptions
{
    class AccountAlreadyExistsException : Exception
    {
        public AccountAlreadyExistsException()
        {
        }

        public AccountAlreadyExistsException(string message) : base(message)
        {
        }
    }
}
