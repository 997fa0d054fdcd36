/*
 * Wraps one named-pipe server stream that serves a single client connection in message mode. Run
 * queues an asynchronous wait for a client. When a client connects, the callback raises
 * ClientConnectedEvent and starts a read loop. Each completed read raises MessageReceivedEvent
 * with its own 1024-byte buffer and then queues the next read. A zero-byte read raises
 * ClientDisconnectedEvent and calls Stop, which closes and disposes the stream, so an instance is
 * finished once its client leaves. _isStopping and _lockingObject keep connect and disconnect
 * handling from running after Stop has begun.
 */
using Valvavan.SDK.Communication.Logging;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.NamedPipes
{
    /// <summary>
    /// Pipe service for Named Pipe Communication
    /// </summary>
    internal class InternalPipeServer : ICommunicationServer
    {
        readonly Logger _log;
        private readonly NamedPipeServerStream _pipeServer;
        /// <summary>
        /// Set by Stop and tested both outside and inside the lock by the callbacks, so connection
        /// or disconnect work that arrives after shutdown is skipped.
        /// </summary>
        private bool _isStopping = false;
        /// <summary>
        /// Used for both pipe buffers and every read buffer. A message longer than 1024 bytes
        /// therefore arrives over several reads, and MessageReceivedEvent fires once per piece.
        /// </summary>
        private const int BufferSize = 1024;
        /// <summary>
        /// A random GUID string fixed at construction. PipeServer stores the instance under this
        /// key, and it is sent as ClientId in connect and disconnect events.
        /// </summary>
        public readonly string Id;
        private readonly object _lockingObject = new object();

        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;
        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        /// Service id
        /// </summary>
        public string ServerId
        {
            get { return Id; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pipeName">Pipe name should be unique</param>
        /// <param name="maxNumberOfServerInstances">Max number of server instances.</param>
        /// <param name="log">Logger</param>
        public InternalPipeServer(string pipeName, int maxNumberOfServerInstances, ILog log)
        {
            // The log source includes the pipe name, e.g. "InternalPipeServer_svc" for pipe "svc".
            _log = new Logger("InternalPipeServer_" + pipeName, log);

            // The access list grants the built-in Users group read/write and LocalSystem full
            // control; no other principal gets an entry.
            var pipeSecurity = new PipeSecurity();
            pipeSecurity.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
            pipeSecurity.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

            // maxNumberOfServerInstances caps how many server streams with this pipe name may
            // exist at once, and creating one beyond the cap throws.
            _pipeServer = NamedPipeServerStreamAcl.Create(
                pipeName,
                PipeDirection.InOut,
                maxNumberOfServerInstances,
                PipeTransmissionMode.Message,
                PipeOptions.Asynchronous,
                BufferSize,
                BufferSize,
                pipeSecurity,
                System.IO.HandleInheritability.None,
                default(PipeAccessRights));

            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Start listening to income connection
        /// </summary>
        public void Run()
        {
            try
            {
                // Returns as soon as the wait is queued; WaitForConnectionCallBack runs later when
                // a client connects, and a failure to queue is logged and rethrown.
                _pipeServer.BeginWaitForConnection(WaitForConnectionCallBack, null);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
                throw;
            }
        }

        /// <summary>
        /// Stop service
        /// </summary>
        public void Stop()
        {
            // Set first so that a pending connection callback completed by the close below returns
            // without calling EndWaitForConnection.
            _isStopping = true;
            try
            {
                if (_pipeServer.IsConnected)
                {
                    _pipeServer.Disconnect();
                }
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
                throw;
            }
            finally
            {
                // Runs even when Disconnect throws, so the stream is released in every case; the
                // logged exception is still rethrown afterwards.
                _pipeServer.Close();
                _pipeServer.Dispose();
            }
        }

        /// <summary>
        /// Send data to client
        /// </summary>
        /// <param name="buf">Data to be sent</param>
        public Task WriteAsync(byte[] buf)
        {
            // With no client connected the data is dropped and an already completed task is
            // returned, so callers can await the result either way.
            if (_pipeServer.IsConnected)
            {
                return _pipeServer.WriteAsync(buf, 0, buf.Length);
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Synchronously send data to client
        /// </summary>
        /// <param name="buf">Data to be sent</param>
        public void Write(byte[] buf)
        {
            // Same rule as WriteAsync: without a connected client the data is discarded and no
            // error is raised.
            if (_pipeServer.IsConnected)
            {
                _pipeServer.Write(buf, 0, buf.Length);
            }
        }

        private void BeginRead(byte[] buffer)
        {
            try
            {
                // The buffer goes in as the async state so EndReadCallBack can recover it. Each
                // read gets a new array, so a buffer handed to subscribers is never overwritten by
                // the next read.
                _pipeServer.BeginRead(buffer, 0, BufferSize, EndReadCallBack, buffer);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
                throw;
            }
        }

        private void WaitForConnectionCallBack(IAsyncResult result)
        {
            // Tested once without the lock to skip locking after shutdown, and again under the
            // lock because a disconnect callback may have called Stop in between.
            if (!_isStopping)
            {
                lock (_lockingObject)
                {
                    if (!_isStopping)
                    {
                        // Completes the connection begun in Run; this must happen before the first
                        // read is queued.
                        _pipeServer.EndWaitForConnection(result);

                        OnConnected();
                        BeginRead(new byte[BufferSize]);
                    }
                }
            }
        }

        private void EndReadCallBack(IAsyncResult result)
        {
            // readBytes counts the bytes actually filled and may be less than BufferSize, so
            // subscribers must use it rather than the buffer length.
            var readBytes = _pipeServer.EndRead(result);
            if (readBytes > 0)
            {
                var buffer = (byte[])result.AsyncState;

                OnMessageReceived(buffer, readBytes);

                BeginRead(new byte[BufferSize]);
            }
            else
            {
                // A zero-byte read means the client closed its end; the double check under the
                // lock keeps disconnect handling from running after Stop has begun.
                if (!_isStopping)
                {
                    lock (_lockingObject)
                    {
                        if (!_isStopping)
                        {
                            // Listeners learn of the disconnect before Stop closes and disposes
                            // the stream.
                            OnDisconnected();
                            Stop();
                        }
                    }
                }

            }
        }

        private void OnMessageReceived(byte[] buffer, int readBytes)
        {
            // Handlers run synchronously on the read callback's thread, and the next read is
            // queued only after they return.
            MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs { Buffer = buffer, ReadBytes = readBytes });
        }

        private void OnConnected()
        {
            ClientConnectedEvent?.Invoke(this, new ClientConnectedEventArgs { ClientId = Id });
        }

        private void OnDisconnected()
        {
            ClientDisconnectedEvent?.Invoke(this, new ClientDisconnectedEventArgs { ClientId = Id });
        }
    }
}
