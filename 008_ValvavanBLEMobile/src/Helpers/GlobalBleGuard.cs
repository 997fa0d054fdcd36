/*
 * Runs asynchronous operations one at a time through a single process-wide semaphore of count one,
 * shared by both RunAsync overloads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Helpers
{
    public static class GlobalBleGuard
    {
        // Common static semaphore to synchronize Android and iOS adapters
        private static readonly SemaphoreSlim GlobalLock = new SemaphoreSlim(1, 1);

        public static async Task<T> RunAsync<T>(Func<Task<T>> operation)
        {
            await GlobalLock.WaitAsync();
            try
            {
                return await operation();
            }
            finally
            {
                // Releasing in finally frees the lock even when the operation throws; otherwise
                // all later callers would wait forever.
                GlobalLock.Release();
            }
        }

        public static async Task RunAsync(Func<Task> operation)
        {
            await GlobalLock.WaitAsync();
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
