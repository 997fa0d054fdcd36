/*
 * An exception type with only a parameterless constructor and no data.
 */
namespace CyneZa.Exceptions
{
    class BleInitializeException : Exception
    {
        public BleInitializeException()
        {
        }
    }
}
