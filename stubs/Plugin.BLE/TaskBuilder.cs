// Stand-in for the Plugin.BLE NuGet package (not served here): Plugin.BLE.Abstractions.Utils.TaskBuilder,
// which turns a started operation plus its completion and interruption events into one Task.
namespace Plugin.BLE.Abstractions.Utils
{
    public static class TaskBuilder
    {
        /// <summary>
        /// Subscribes both handlers, runs <paramref name="execute"/>, and completes with the first
        /// completion or interruption; both handlers are unsubscribed again before returning. An
        /// interruption fails the task when <paramref name="throwInterruptedException"/> is set,
        /// otherwise it completes with the default value.
        /// </summary>
        public static async Task<TReturn> FromEvent<TReturn, TEventHandler, TRejectHandler>(
            Action execute,
            Func<Action<TReturn>, Action<Exception>, TEventHandler> getCompleteHandler,
            Action<TEventHandler> subscribeComplete,
            Action<TEventHandler> unsubscribeComplete,
            Func<Action<Exception>, TRejectHandler> getRejectHandler,
            Action<TRejectHandler> subscribeReject,
            Action<TRejectHandler> unsubscribeReject,
            CancellationToken token = default,
            bool throwInterruptedException = false)
        {
            var tcs = new TaskCompletionSource<TReturn>(TaskCreationOptions.RunContinuationsAsynchronously);
            var handler = getCompleteHandler(result => tcs.TrySetResult(result), ex => tcs.TrySetException(ex));
            var rejectHandler = getRejectHandler(ex =>
            {
                if (throwInterruptedException)
                    tcs.TrySetException(ex);
                else
                    tcs.TrySetResult(default);
            });

            try
            {
                subscribeComplete(handler);
                subscribeReject(rejectHandler);
                using (token.Register(() => tcs.TrySetCanceled(token)))
                {
                    execute();
                    return await tcs.Task;
                }
            }
            finally
            {
                unsubscribeReject(rejectHandler);
                unsubscribeComplete(handler);
            }
        }
    }
}
