/*
 * Runs BLE work one operation at a time across the process by making every caller hold the same
 * single-slot semaphore around its delegate, with overloads for work that returns a value and work
 * that does not.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Serializes BLE device access across the whole app process.
    /// </summary>
    public static class GlobalBleGuard
    {
        private static readonly SemaphoreSlim GlobalLock = new SemaphoreSlim(1, 1);

        public static Task<T> RunAsync<T>(Func<Task<T>> operation)
            => RunAsync(operation, CancellationToken.None);

        public static async Task<T> RunAsync<T>(Func<Task<T>> operation, CancellationToken cancellationToken)
        {
            // A cancelled wait throws before the try, so nothing is released; once running, the
            // operation ignores the token. A nested RunAsync call from inside an operation waits
            // forever.
            await GlobalLock.WaitAsync(cancellationToken);

            try
            {
                return await operation();
            }
            finally
            {
                GlobalLock.Release();
            }
        }

        public static Task RunAsync(Func<Task> operation)
            => RunAsync(operation, CancellationToken.None);

        public static async Task RunAsync(Func<Task> operation, CancellationToken cancellationToken)
        {
            await GlobalLock.WaitAsync(cancellationToken);

            try
            {
                await operation();
            }
            finally
            {
                GlobalLock.Release();
            }
        }
    }
}
