/*
 * Serializes requests to one device connection so that only one request awaits a response at a
 * time. A request either becomes current and is sent at once, or waits in a FIFO queue; each
 * response, error or timeout finishes the current request's task and starts the next one.
 * Connection events drive this: ResponseReceived completes the current request, DeviceIsBusy
 * triggers a delayed resend, and a state change while a request is awaited fails the whole queue.
 * A response timeout fails only the current request and queued requests on its channel, and a bad
 * response fails only the current request.
 */
using Valvavan.SDK.Communication.BLE;
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Logging;
using Valvavan.SDK.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    public sealed class CommandQueue
    {
        /// <summary>
        /// Guards _transmitQueue and _currentTransmit, which are changed together under it whenever
        /// a request moves from the queue to current.
        /// </summary>
        readonly object _queueLock = new object();
        readonly Queue<PendingRequestDesc> _transmitQueue = new Queue<PendingRequestDesc>();
        readonly Logger _log;
        /// <summary>
        /// The request whose response is being awaited; null means the queue is idle, and the next
        /// enqueued request is sent immediately.
        /// </summary>
        PendingRequestDesc _currentTransmit;

        public event EventHandler<ValvavanErrorCode> TransmitErrorOccured;

        public IConnectionController DeviceConnection { get; }

        public CommandQueue(IConnectionController deviceConnection, ILog log)
        {
            // The logger is tagged with the connection id, so entries from several devices can be
            // told apart.
            _log = new Logger("CommandQueue:" + deviceConnection.Id, log);
            DeviceConnection = deviceConnection;
            DeviceConnection.DeviceIsBusy += DeviceConncetion_DeviceIsBusy;
            DeviceConnection.ResponseReceived += DeviceConncetion_ResponseReceived;
            DeviceConnection.ConnectionStateChanged += DeviceConnection_ConnectionStateChanged;
        }

        private void DeviceConncetion_ResponseReceived(object sender, MessageBuffer e)
        {
            try
            {
                // Any failure while decrypting or handing over the response fails only the current
                // request; non-Valvavan exceptions are reported as BlePacketParseError.
                HandleResponse(e);
            }
            catch (ValvavanException ex)
            {
                _log.WriteLine($"OnLastPacketReceived exception: {ex.Message}", LogErrorSeverity.Error);
                HandleTransmitError(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _log.WriteLine($"OnLastPacketReceived exception: {ex.Message}", LogErrorSeverity.Error);
                HandleTransmitError(ValvavanErrorCode.BlePacketParseError);
            }
        }

        private void DeviceConncetion_DeviceIsBusy(object sender, EventArgs e)
        {
            try
            {
                // Cancelling the busy token wakes the SendTransmit wait for the current request,
                // which then waits and resends the request. The token may already be disposed once
                // that attempt has ended, so ObjectDisposedException is ignored.
                _currentTransmit?.DeviceBusyCts?.Cancel();
            }
            catch (ObjectDisposedException) { }
        }

        private void DeviceConnection_ConnectionStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Any state change counts as a disconnect while a request is awaited. With no
                // current request, or with an already disposed token, nothing happens.
                _currentTransmit?.DeviceDisconnectedCts?.Cancel();
            }
            catch (ObjectDisposedException) { }
        }

        public Task<MessageBuffer> SendRequestAndWaitResponseAsync(EncryptedRequest request, int timeout)
        {
            return EnqueueAndWaitResponseAsync(request, timeout);
        }
        
        internal Task<MessageBuffer> SendRequestAndWaitResponseAsync(RawRequest request, int timeout)
        {
            return EnqueueAndWaitResponseAsync(request, timeout);
        }

        /// <summary>
        /// Returns the request's task, which completes with the response buffer or faults with a
        /// ValvavanException. A timeout outside 1 to 100000 throws from PendingRequestDesc before
        /// anything is queued.
        /// </summary>
        private Task<MessageBuffer> EnqueueAndWaitResponseAsync(IRequestToDevice request, int timeout)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var transmit = new PendingRequestDesc(request, timeout);
            bool queueIsEmpty = true;

            lock (_queueLock)
            {
                if (_currentTransmit != null)
                {
                    queueIsEmpty = false;

                    _transmitQueue.Enqueue(transmit);
                }
                else
                {
                    _currentTransmit = transmit;
                }
            }

            // The send happens outside the lock, so the lock is never held across the connection
            // call.
            if (queueIsEmpty)
            {
                SendTransmit(transmit);
            }

            return transmit.Tcs.Task;
        }
        
        /// <summary>
        /// Bypasses the queue, so the request can go out while another request is awaiting its
        /// response, and nothing waits for a reply.
        /// </summary>
        public Task SendRequestAsync(EncryptedRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            return DeviceConnection.SendRequestAsync(request);
        }

        /// <summary>
        /// Drives one request through its attempts until it is answered, fails, or the busy
        /// deadline passes; the request that follows it is started by the response and error
        /// handlers, not by this loop.
        /// </summary>
        private async void SendTransmit(PendingRequestDesc transmit)
        {
            var startTime = DateTime.UtcNow;

            int attempt = 1;

            while (true)
            {
                // The deadline is counted in seconds from the first attempt and checked only
                // before each attempt, so it limits busy retries rather than a single wait.
                if ((DateTime.UtcNow - startTime).TotalSeconds > SdkConfig.DeviceBusyTransmitTimeout)
                {
                    HandleTransmitError(ValvavanErrorCode.DeviceIsBusy);
                    break;
                }

                // New token sources are made for each attempt and stored on the request, so the
                // busy and state-change handlers can cancel the current attempt; the linked source
                // ends the wait on either one.
                using (var deviceDisconnectedCts = new CancellationTokenSource())
                {
                    transmit.DeviceDisconnectedCts = deviceDisconnectedCts;

                    using (var deviceBusyCts = new CancellationTokenSource())
                    {
                        transmit.DeviceBusyCts = deviceBusyCts;

                        using (CancellationTokenSource cts = CancellationTokenSource
                            .CreateLinkedTokenSource(deviceDisconnectedCts.Token, deviceBusyCts.Token))
                        {
                            try
                            {
                                // This is called again on each retry; for a RawRequest, that
                                // encrypts the data again each time.
                                await DeviceConnection
                                        .SendRequestAsync(transmit.Request.GetEncryptedRequest());
                            }
                            catch (ValvavanException ex)
                            {
                                _log.WriteLine($"OnSendTransmit exception: {ex.Message}", LogErrorSeverity.Error);
                                // A send failure fails every current and queued request and raises
                                // TransmitErrorOccured. The wait that follows then rethrows that
                                // fault, and the empty catch at the end swallows it.
                                HandleControllerError(ex.ErrorCode);
                            }
                            catch (Exception ex)
                            {
                                _log.WriteLine($"OnSendTransmit exception: {ex.Message}", LogErrorSeverity.Error);
                                HandleControllerError(ValvavanErrorCode.BleSendError);
                            }

                            try
                            {
                                // Waits until HandleResponse or an error path completes the task;
                                // the request's Timeout is passed to TimeoutAfter unchanged.
                                await transmit.Tcs.Task.TimeoutAfter(transmit.Timeout, cts.Token);
                            }
                            catch (TimeoutException)
                            {
                                // A missing reply fails the current request and queued requests on
                                // its channel, then starts the first request that is left.
                                HandleChannelError(ValvavanErrorCode.BleResponseTimeout, transmit.Request.ChannelNo);
                            }
                            catch (OperationCanceledException)
                            {
                                if (deviceBusyCts.IsCancellationRequested)
                                {
                                    // The backoff grows by one second per attempt, up to
                                    // SdkConfig.DeviceBusyTransmitInterval: attempts 1, 2 and 3
                                    // wait 1000, 2000 and 3000 ms when the cap is higher.
                                    var delay = Math.Min(1000 * attempt, SdkConfig.DeviceBusyTransmitInterval);

                                    _log.WriteLine($"Vault is busy on other connection. Waiting {delay} ms before retrying transmit for {attempt + 1} time", LogErrorSeverity.Information);

                                    await Task.Delay(delay);
                                    ++attempt;
                                    continue;
                                }
                                if (deviceDisconnectedCts.IsCancellationRequested)
                                {
                                    HandleControllerError(ValvavanErrorCode.DeviceDisconnected);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }

                // Reached after a reply, a handled error or a disconnect; only the busy path
                // loops.
                break;
            }
        }

        /// <summary>
        /// The current request decrypts the response before the lock is taken, so a decryption
        /// failure leaves the queue unchanged until the caller's catch fails that request. With no
        /// current request, the buffer is dropped.
        /// </summary>
        private void HandleResponse(MessageBuffer buffer)
        {
            PendingRequestDesc next = null;
            PendingRequestDesc currentTransmit = null;

            if (_currentTransmit != null)
            {
                buffer = _currentTransmit.Request.GetDecryptedResponseBuffer(buffer.Data);
            }

            lock (_queueLock)
            {
                currentTransmit = _currentTransmit;

                if (_transmitQueue.Count > 0)
                {
                    // get next transmit from queue
                    next = _transmitQueue.Dequeue();

                    // mark next transmit as current
                    _currentTransmit = next;
                }
                else
                {
                    _currentTransmit = null;
                }
            }

            // complete current transmit as received response
            if (currentTransmit != null)
            {
                // TrySetResult does nothing if the task has already finished, for example after an
                // error path failed it.
                currentTransmit.Tcs.TrySetResult(buffer);
            }

            // start next transmit if queue is not empty
            if (next != null)
            {
                SendTransmit(next);
            }
        }

        /// <summary>
        /// Fails all pending requests and notifies subscribers when the connection itself has
        /// failed; exceptions are logged, so this error path does not throw into its caller.
        /// </summary>
        private void HandleControllerError(ValvavanErrorCode errorCode)
        {
            try
            {
                _log.WriteLine($"Transmit Error ({errorCode})", LogErrorSeverity.Error);

                DiscardTransmitQueue(errorCode);

                InvokeUtils.SafeInvoke(TransmitErrorOccured, this, errorCode, _log);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        /// <summary>
        /// Channel-scoped failure used for response timeouts; it raises no event.
        /// </summary>
        private void HandleChannelError(ValvavanErrorCode errorCode, byte channelNo)
        {
            try
            {
                _log.WriteLine($"C:{channelNo} Channel  Error ({errorCode})", LogErrorSeverity.Error);

                DiscardTransmitQueue(errorCode, channelNo);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        /// <summary>
        /// Fails only the current request and moves on to the next queued one, which is sent right
        /// away.
        /// </summary>
        private void HandleTransmitError(ValvavanErrorCode errorCode)
        {
            try
            {
                _log.WriteLine($"Send Error ({errorCode})", LogErrorSeverity.Error);

                PendingRequestDesc next = null;
                PendingRequestDesc currentTransmit = null;

                lock (_queueLock)
                {
                    currentTransmit = _currentTransmit;

                    if (_transmitQueue.Count > 0)
                    {
                        // get next transmit from queue
                        next = _transmitQueue.Dequeue();

                        // mark next transmit as current
                        _currentTransmit = next;
                    }
                    else
                    {
                        _currentTransmit = null;
                    }
                }

                if (currentTransmit != null)
                {
                    currentTransmit.Tcs.TrySetException(new ValvavanException(errorCode));
                }
                if (next != null)
                {
                    SendTransmit(next);
                }
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        /// <summary>
        /// Collects requests under the lock and fails them after the lock is released, because
        /// TrySetException can run awaiting continuations inline. The queue is left idle, so the
        /// next enqueued request is sent immediately.
        /// </summary>
        private void DiscardTransmitQueue(ValvavanErrorCode errorCode)
        {
            var toDiscard = new List<PendingRequestDesc>();

            lock (_queueLock)
            {
                if (_currentTransmit != null)
                {
                    toDiscard.Add(_currentTransmit);
                    _currentTransmit = null;
                }

                toDiscard.AddRange(_transmitQueue);

                _transmitQueue.Clear();
            }

            if (toDiscard.Count > 0)
            {
                _log.WriteLine($"Discarded {toDiscard.Count} commands", LogErrorSeverity.Information);
            }

            foreach (var transmit in toDiscard)
            {
                transmit.Tcs.TrySetException(new ValvavanException(errorCode));
            }
        }

        private void DiscardTransmitQueue(ValvavanErrorCode errorCode, byte channelNo)
        {
            var toDiscard = new List<PendingRequestDesc>();
            PendingRequestDesc nextTransmit = null;

            lock (_queueLock)
            {
                // The current request is discarded whatever its channel.
                if (_currentTransmit != null)
                {
                    toDiscard.Add(_currentTransmit);
                    _currentTransmit = null;
                }

                var queueList = _transmitQueue.ToList();
                // For example, if current X on channel 1 times out with queue A(1), B(2), C(1),
                // then X, A and C fail and B becomes current and is sent. Except compares by
                // reference and keeps the remaining requests in order.
                toDiscard.AddRange(queueList.Where(t => t.Request.ChannelNo == channelNo));

                queueList = queueList.Except(toDiscard).ToList();

                _transmitQueue.Clear();
                foreach (var transmit in queueList)
                    _transmitQueue.Enqueue(transmit);

                if (_transmitQueue.Count > 0)
                {
                    // get next transmit from queue
                    nextTransmit = _transmitQueue.Dequeue();

                    // mark next transmit as current
                    _currentTransmit = nextTransmit;
                }
                else
                {
                    _currentTransmit = null;
                }

            }

            if (toDiscard.Count > 0)
            {
                _log.WriteLine($"Discarded {toDiscard.Count} commands", LogErrorSeverity.Information);
            }

            foreach (var transmit in toDiscard)
            {
                transmit.Tcs.TrySetException(new ValvavanException(errorCode));
            }

            // start next transmit if queue is not empty
            if (nextTransmit != null)
            {
                SendTransmit(nextTransmit);
            }
        }
    }
}
