/*
 * Extension methods that await a task but throw TimeoutException after a given number of
 * milliseconds; the slow task is not cancelled and keeps running.
 */
using System.Threading.Tasks;

namespace Valvavan.BLE.Common.Utils
{
    public static class TaskUtils
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int millisecondsTimeout)
        {
            if (task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout)))
            {
                return await task;
            }
            else
            {
                throw new System.TimeoutException();
            }
        }

        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int millisecondsTimeout, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A cancelled token makes the delay finish first, so the check below reports
            // cancellation rather than a timeout.
            if (task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout, cancellationToken)))
            {
                return await task;
            }
            else
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new System.TimeoutException();
            }
        }
    }
}
