using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Communication.Tasks
{
    /// <summary>
    /// Waits for the HES connection to be established asynchronously.
    /// </summary>
    internal class WaitHesConnectionProc
    {
        private readonly HesMobileConnection _hesMobileConnection;
        private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WaitHesConnectionProc"/> class.
        /// </summary>
        /// <param name="hesMobileConnection">The official hes mobile connection object.</param>
        public WaitHesConnectionProc(HesMobileConnection hesMobileConnection)
        {
            _hesMobileConnection = hesMobileConnection;
        }

        /// <summary>
        /// Waits for the connection to be established asynchronously.
        /// <para>
        /// Timeout 10 sec.
        /// </para>
        /// </summary>
        /// <returns>Returns the connection status.</returns>
        public async Task<bool> Run(string hesAddress, int timeout = 10_000)
        {
            try
            {
                if (_hesMobileConnection.IsConnected)
                {
                    return true;
                }

                _hesMobileConnection.Start(hesAddress);
                _hesMobileConnection.ConnectionStateChanged += HesMobileConnection_ConnectionStateChanged;

                return await DotNETUtils.TimeoutAfter(_tcs.Task, timeout);
            }
            catch (TimeoutException)
            {
                return false;
            }
            finally
            {
                _hesMobileConnection.ConnectionStateChanged -= HesMobileConnection_ConnectionStateChanged;
            }
        }

        private void HesMobileConnection_ConnectionStateChanged(object? sender, EventArgs args)
        {
            if (_hesMobileConnection.IsConnected)
            {
                _tcs.TrySetResult(true);
            }
        }
    }
}
