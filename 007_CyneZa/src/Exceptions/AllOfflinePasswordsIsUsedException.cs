/*
 * An exception type whose parameterless constructor supplies a fixed English message.
 */
namespace CyneZa.Exceptions
{
    class AllOfflinePasswordsIsUsedException : Exception
    {
        public AllOfflinePasswordsIsUsedException() : this("All offline passwords used")
        {
        }

        public AllOfflinePasswordsIsUsedException(string message) : base(message)
        {
        }
    }
}
