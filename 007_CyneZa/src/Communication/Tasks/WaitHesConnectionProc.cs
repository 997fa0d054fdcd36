/*
 * Starts the HES mobile connection if it is not already up, then waits for a
 * ConnectionStateChanged event that reports it connected. It returns false if that does not happen
 * within the timeout. The TaskCompletionSource belongs to the instance and completes only once, so
 * any later Run call on the same instance that reaches the wait returns true at once.
 */
using Valvavan.SDK.Communication.Utils;
using CyneZa.Modules.OldSdk;
using System;
using System.Threading.Tasks;

namespace CyneZa.Communication.Tasks
{
    /// <summary>
    /// Waits until Mobile Hes connection is established
    /// </summary>
    class WaitHesConnectionProc
    {
        readonly HesMobileConnection _hesMobileConnection;
        readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public WaitHesConnectionProc(HesMobileConnection hesMobileConnection)
        {
            _hesMobileConnection = hesMobileConnection;
        }

        /// <summary>
        /// Waits until Hes connection is established. Returns false if timeout ocured.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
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

                // A TimeoutException from this wait becomes false in the handler below.
                return await DotNETUtils.TimeoutAfter(_tcs.Task, timeout);
            }
            catch (TimeoutException)
            { 
                return false;
            }
            finally
            {
                // Unsubscribing in finally, on every path, stops a later state change from
                // reaching this instance.
                _hesMobileConnection.ConnectionStateChanged -= HesMobileConnection_ConnectionStateChanged;
            }
        }

        void HesMobileConnection_ConnectionStateChanged(object sender, EventArgs args)
        {
            if (_hesMobileConnection.IsConnected)
            {
                // TrySetResult tolerates further connected events after the first one has
                // completed the task.
                _tcs.TrySetResult(true);
            }
        }
    }
}
