/*
 * Declares an internal exception type with only a parameterless constructor, so it carries no
 * custom message.
 */
using System;

namespace CyneZa.Exceptions
{
    internal class AzureConnectionNotFoundException : Exception
    {
        public AzureConnectionNotFoundException()
        {
        }
    }
}
