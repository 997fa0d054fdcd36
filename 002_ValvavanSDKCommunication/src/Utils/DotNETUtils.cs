using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Utils
{
    public static class DotNETUtils
    {
        /// <summary>
        /// Awaits the task, or throws TimeoutException when it has not finished within the time.
        /// The task that loses the race keeps running.
        /// </summary>
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int millisecondsTimeout)
        {
            if (task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout)))
                return await task;

            throw new TimeoutException();
        }
    
        /// <summary>
        /// As above; a cancelled token ends the wait with OperationCanceledException.
        /// </summary>
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout, cancellationToken)))
                return await task;

            cancellationToken.ThrowIfCancellationRequested();
            throw new TimeoutException();
        }
    }
}
