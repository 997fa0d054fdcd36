/*
 * Runs a native BLE operation with a time limit and lets the caller move on when the operation
 * ignores cancellation. A call that times out leaves its task running and records it as pending.
 * Until that task finishes, each new RunAsync on the same instance fails at once with
 * BleOperationPendingException, which carries how long the old task has run. A continuation on the
 * abandoned task clears the pending slot and logs how it ended. _sync guards the pending task and
 * its start time, which callers and that continuation share.
 */
using Valvavan.BLE.Common.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Keeps BleDevice available while a native BLE operation ignores cancellation.
    /// </summary>
    internal sealed class BoundedGattOperation
    {
        private readonly string _name;
        private readonly string _deviceId;
        private readonly ILogger _logger;
        private readonly object _sync = new object();
        private Task _pending;
        private long _pendingSince;

        public BoundedGattOperation(string name, string deviceId, ILogger logger)
        {
            _name = name;
            _deviceId = deviceId;
            _logger = logger;
        }

        public async Task<T> RunAsync<T>(Func<Task<T>> start, int timeoutMs)
        {
            lock (_sync)
            {
                // Only an abandoned task is ever stored here, so a null or finished one lets the
                // new operation start.
                if (_pending is { IsCompleted: false })
                    throw new BleOperationPendingException(_name, Stopwatch.GetElapsedTime(_pendingSince));
            }

            var startedAt = Stopwatch.GetTimestamp();
            var operation = start();

            try
            {
                return await operation.WaitAsync(TimeSpan.FromMilliseconds(timeoutMs));
            }
            catch (TimeoutException) when (operation.IsCompleted)
            {
                // The task can finish between the timeout firing and this filter; awaiting it then
                // returns its result or rethrows its own fault instead of reporting a timeout.
                return await operation;
            }
            catch (TimeoutException)
            {
                Abandon(operation, startedAt);
                throw new BleOperationTimeoutException(
                    _name,
                    $"The {_name} did not complete within {timeoutMs} ms");
            }
        }

        private void Abandon<T>(Task<T> operation, long startedAt)
        {
            lock (_sync)
            {
                _pending = operation;
                _pendingSince = startedAt;
            }

            _ = operation.ContinueWith(finished =>
            {
                lock (_sync)
                {
                    // Between this task finishing and the continuation running, a new call can
                    // pass the pending check, time out and store its own task; this test keeps
                    // that newer task from being cleared.
                    if (ReferenceEquals(_pending, finished))
                        _pending = null;
                }

                var elapsed = Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds;
                var exception = finished.Exception;

                if (exception != null)
                {
                    _logger.LogInformation(
                        "BleDevice: abandoned {Operation} on {DeviceId} failed after {ElapsedMs:F0} ms: {Reason}",
                        _name,
                        _deviceId,
                        elapsed,
                        exception.GetBaseException().Message);
                }
                else if (finished.IsCanceled)
                {
                    _logger.LogInformation(
                        "BleDevice: abandoned {Operation} on {DeviceId} was cancelled after {ElapsedMs:F0} ms",
                        _name,
                        _deviceId,
                        elapsed);
                }
                else
                {
                    _logger.LogInformation(
                        "BleDevice: abandoned {Operation} on {DeviceId} completed after {ElapsedMs:F0} ms with result {Result}",
                        _name,
                        _deviceId,
                        elapsed,
                        finished.Result);
                }
            }, TaskScheduler.Default);
        }
    }
}
