/*
 * One queued request with its timeout, the task its caller awaits, and per-attempt cancellation
 * sources that CommandQueue sets and disposes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    sealed class PendingRequestDesc
    {
        public IRequestToDevice Request { get; }

        public int Timeout { get; }

        public CancellationTokenSource DeviceBusyCts { get; internal set; }

        public CancellationTokenSource DeviceDisconnectedCts { get; internal set; }

        public PendingRequestDesc(IRequestToDevice request, int timeout)
        {
            Request = request ?? throw new ArgumentNullException(nameof(request));

            // Timeout must be 1 to 100000 inclusive; both 0 and 100001 throw
            // ArgumentOutOfRangeException.
            if (timeout <= 0 || timeout > 100_000)
                throw new ArgumentOutOfRangeException(nameof(timeout));

            Timeout = timeout;
        }

        /// <summary>
        /// Each instance has its own task source, which is completed once by whichever response,
        /// error or discard comes first.
        /// </summary>
        public TaskCompletionSource<MessageBuffer> Tcs { get; } = new TaskCompletionSource<MessageBuffer>();
    }
}
