using System;

namespace Valvavan.BLE.Common.Exceptions
{
    /// <summary>
    /// Exception thrown when the BLE link closes before the peer answers
    /// </summary>
    public class BleLinkClosedException : Exception
    {
        public BleLinkClosedException() : base("The BLE link was closed")
        {
        }
    }
}
