/*
 * Supplies a shared do-nothing keepalive host: BeginBackgroundTask returns null, so callers get no
 * handle to dispose, and DescribeConditions returns an empty string.
 */
using Valvavan.BLE.Mobile.Interface;
using System;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// <see cref="IKeepaliveHost"/> that does nothing.
    /// </summary>
    public sealed class NullKeepaliveHost : IKeepaliveHost
    {
        public static readonly NullKeepaliveHost Instance = new NullKeepaliveHost();

        private NullKeepaliveHost() { }

        public IDisposable BeginBackgroundTask(string name) => null;

        public string DescribeConditions() => string.Empty;
    }
}
