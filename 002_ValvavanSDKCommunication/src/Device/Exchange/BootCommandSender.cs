/*
 * Sends commands over a connection that reports boot state, either without waiting or waiting for
 * one reply. A waiting request stores its TaskCompletionSource in _currentRequestTcs and
 * subscribes to the controller's response and state events. The first response, disconnect, send
 * failure or timeout then completes that source through HandleResponse or HandleError. Both of
 * those detach the handlers and clear the field. Only one pending request is tracked at a time.
 */
using Valvavan.SDK.Communication.Command;
using Valvavan.SDK.Communication.Interfaces;
using Valvavan.SDK.Communication.Logging;
using Valvavan.SDK.Communication.Utils;
using System;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Device.Exchange
{
    /// <summary>
    /// Helper class to send commands to device when device is in the BOOT state.
    /// </summary>
    sealed class BootCommandSender
    {
        readonly Logger _log;

        IConnectionController _connectionController;
        /// <summary>
        /// Holds the single outstanding request; starting a new waiting request replaces it. While
        /// it is null, responses and errors are ignored.
        /// </summary>
        TaskCompletionSource<byte[]> _currentRequestTcs;

        public BootCommandSender(IConnectionController deviceConnection, ILog log)
        {
            _log = new Logger(nameof(BootCommandSender), log);
            _connectionController = deviceConnection ?? throw new ArgumentNullException(nameof(deviceConnection));
        }

        void ConnectionController_ConnectionStateChanged(object sender, EventArgs e)
        {
            // Any state other than Connected fails the pending request with DeviceDisconnected.
            if (_connectionController.State != ConnectionState.Connected)
                HandleError(ValvavanErrorCode.DeviceDisconnected);
        }

        void ConncetionController_ResponseReceived(object sender, MessageBuffer e)
        {
            // Exceptions from handling a response fail the pending request: a ValvavanException
            // keeps its code, and any other exception becomes BlePacketParseError.
            try
            {
                HandleResponse(e);
            }
            catch (ValvavanException ex)
            {
                _log.WriteLine("OnLastPacketReceived exception: " + ex.Message, LogErrorSeverity.Error);
                HandleError(ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _log.WriteLine("OnLastPacketReceived exception: " + ex.Message, LogErrorSeverity.Error);
                HandleError(ValvavanErrorCode.BlePacketParseError);
            }
        }

        public Task SendRequestAsync(CommandBase command)
        {
            // Both send methods refuse to run unless the controller reports boot state, and they
            // throw UnknownError synchronously to the caller.
            if (!_connectionController.IsBoot())
                throw new ValvavanException(ValvavanErrorCode.UnknownError);

            return _connectionController.SendRequestAsync(new ControlRequest(command.Data));
        }

        public Task<byte[]> SendRequestAndWaitResponseAsync(CommandBase command, int timeout)
        {
            if (!_connectionController.IsBoot())
                throw new ValvavanException(ValvavanErrorCode.UnknownError);

            var taskCompletionSource = new TaskCompletionSource<byte[]>();
            SendRequest(new ControlRequest(command.Data), taskCompletionSource, timeout);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Handlers are attached before sending so that a reply arriving during the send is not
        /// missed. A send failure fails the request through HandleError.
        /// </summary>
        async void SendRequest(ControlRequest request, TaskCompletionSource<byte[]> tcs, int timeout)
        {
            _connectionController.ConnectionStateChanged += ConnectionController_ConnectionStateChanged;
            _connectionController.ResponseReceived += ConncetionController_ResponseReceived;

            try
            {
                _currentRequestTcs = tcs;
                await _connectionController.SendRequestAsync(request);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
                HandleError(ValvavanErrorCode.BleSendError);
            }

            try
            {
                // If nothing completes the request within timeout, it fails with
                // BleResponseTimeout. Any other exception from the wait only detaches the
                // handlers.
                await tcs.Task.TimeoutAfter(timeout);
            }
            catch (TimeoutException)
            {
                HandleError(ValvavanErrorCode.BleResponseTimeout);
            }
            catch (Exception)
            {
                _connectionController.ConnectionStateChanged -= ConnectionController_ConnectionStateChanged;
                _connectionController.ResponseReceived -= ConncetionController_ResponseReceived;
            }
        }

        void HandleResponse(MessageBuffer buffer)
        {
            if (_currentRequestTcs != null)
            {
                _connectionController.ConnectionStateChanged -= ConnectionController_ConnectionStateChanged;
                _connectionController.ResponseReceived -= ConncetionController_ResponseReceived;

                // The field is cleared before the result is set because TrySetResult can run
                // continuations inline. A continuation that starts the next request must not have
                // its new source wiped.
                var taskCompletionSource = _currentRequestTcs;
                _currentRequestTcs = null;

                taskCompletionSource.TrySetResult(buffer.Data);
            }
        }

        void HandleError(ValvavanErrorCode errorCode)
        {
            // Does nothing when no request is pending, so a late timeout or a second error after a
            // response has no effect.
            if (_currentRequestTcs != null)
            {
                _connectionController.ConnectionStateChanged -= ConnectionController_ConnectionStateChanged;
                _connectionController.ResponseReceived -= ConncetionController_ResponseReceived;

                var taskCompletionSource = _currentRequestTcs;
                _currentRequestTcs = null;

                taskCompletionSource.TrySetException(new ValvavanException(errorCode));
            }
        }
    }
}
