/*
 * Serves several clients on one pipe name by keeping a pool of InternalPipeServer instances keyed
 * by their Id. Start creates the first instance, and each time an instance gets a client a new one
 * is created to wait for the next. When an instance reports a disconnect, it is unsubscribed,
 * stopped and removed. Instance events update the client count and are then re-raised through the
 * SynchronizationContext captured at construction, so subscribers receive them there rather than
 * on pipe I/O threads. Writes go to every pooled instance, and those without a connected client
 * drop the data.
 */
using Valvavan.SDK.Communication.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.NamedPipes
{
    /// <summary>
    /// Server that can contain several Named Pipe server objects to process multiple connections.
    /// </summary>
    public class PipeServer
    {
        /// <summary>
        /// Each instance receives this value as the cap on streams with this pipe name, and the
        /// waiting instance counts too. Once 32 exist, creating another fails inside
        /// ClientConnectedHandler, which logs the error.
        /// </summary>
        private const int MaxNumberOfServerInstances = 32;
        #region Properties

        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;
        public event EventHandler<ClientConnectedEventArgs> ClientConnectedEvent;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnectedEvent;


        readonly Logger _log;
        private readonly object _clientsCountLock = new object();
        /// <summary>
        /// Taken from AsyncOperationManager on the constructing thread; when that thread has no
        /// context, it is a default one whose Post queues work to the thread pool.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// This is the pipe name shared by every instance, not any instance's Id.
        /// </summary>
        public string ServerId { get; }
        /// <summary>
        /// Concurrent because the connect and disconnect handlers add and remove entries on pipe
        /// callback threads while writes and Stop enumerate it.
        /// </summary>
        readonly IDictionary<string, ICommunicationServer> _servers;
        /// <summary>
        /// Return true if any client connected to the server
        /// </summary>
        public bool IsConnected => ConnectedClientsCount > 0;

        /// <summary>
        /// Changed only under _clientsCountLock in the connect and disconnect handlers; reads take
        /// no lock.
        /// </summary>
        public int ConnectedClientsCount { get; private set; }

        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverId">Server id</param>
        /// <param name="log">Logger</param>
        public PipeServer(string serverId, ILog log)
        {
            _log = new Logger("PipeServer", log);
            ServerId = serverId;
            _synchronizationContext = AsyncOperationManager.SynchronizationContext;
            _servers = new System.Collections.Concurrent.ConcurrentDictionary<string, ICommunicationServer>();
        }

        /// <summary>
        /// Start service
        /// </summary>
        public void Start()
        {
            StartNamedPipeServer();
        }

        /// <summary>
        /// Stop service
        /// </summary>
        public void Stop()
        {
            // Each instance is unsubscribed before it stops, so its shutdown raises no events
            // here; a failure is logged and the loop continues with the rest.
            foreach (var server in _servers.Values)
            {
                try
                {
                    UnregisterFromServerEvents(server);
                    server.Stop();
                }
                catch (Exception)
                {
                    _log.WriteLine("Fialed to stop Pipe server", LogErrorSeverity.Error);
                }
            }

            // Cleared after the loop, so a later Start begins with an empty pool.
            _servers.Clear();
        }

        /// <summary>
        /// Send data to all connected clients
        /// </summary>
        /// <param name="buf">Data to be sent</param>
        public async Task WriteToAllAsync(byte[] buf)
        {
            // ToList snapshots the instances first; each write is awaited before the next starts,
            // so one slow client delays the others.
            foreach (var server in _servers.Values.ToList())
            {
                await server.WriteAsync(buf);
            }
        }

        /// <summary>
        /// Send data to all connected clients
        /// </summary>
        /// <param name="buf">Data to be sent</param>
        public void WriteToAll(byte[] buf)
        {
            foreach (var server in _servers.Values.ToList())
            {
                server.Write(buf);
            }
        }

        private void StartNamedPipeServer()
        {
            // Every instance gets the same pipe name, ServerId, and each incoming client is paired
            // with one waiting instance.
            var server = new InternalPipeServer(ServerId, MaxNumberOfServerInstances, _log.Log);

            // Added to the pool before subscribing and Run, so the instance can already be found
            // by Id when its connect callback fires.
            _servers[server.Id] = server;

            server.ClientConnectedEvent += ClientConnectedHandler;
            server.ClientDisconnectedEvent += ClientDisconnectedHandler;
            server.MessageReceivedEvent += MessageReceivedHandler;

            // Run only queues the wait; this method returns before any client connects.
            server.Run();
        }

        private void StopNamedPipeServer(string id)
        {
            // Throws KeyNotFoundException when id is absent, for example after Stop has cleared
            // the pool; ClientDisconnectedHandler catches and logs it.
            UnregisterFromServerEvents(_servers[id]);
            _servers[id].Stop();

            _servers.Remove(id);
        }

        private void UnregisterFromServerEvents(ICommunicationServer server)
        {
            server.ClientConnectedEvent -= ClientConnectedHandler;
            server.ClientDisconnectedEvent -= ClientDisconnectedHandler;
            server.MessageReceivedEvent -= MessageReceivedHandler;
        }

        private void OnMessageReceived(MessageReceivedEventArgs eventArgs)
        {
            // Post queues the raise on the captured context and returns at once, so pipe threads
            // never wait for subscribers; the args travel as the state object and are cast back.
            _synchronizationContext.Post((e) =>
            {
                MessageReceivedEvent?.Invoke(this, (MessageReceivedEventArgs)e);
            }, eventArgs);
        }

        private void OnClientConnected(ClientConnectedEventArgs eventArgs)
        {
            _synchronizationContext.Post((e) =>
            {
                ClientConnectedEvent?.Invoke(this, (ClientConnectedEventArgs)e);
            }, eventArgs);
        }

        private void OnClientDisconnected(ClientDisconnectedEventArgs eventArgs)
        {
            _synchronizationContext.Post((e) =>
            {
                ClientDisconnectedEvent?.Invoke(this, (ClientDisconnectedEventArgs)e);
            }, eventArgs);
        }

        #region Event Handlers

        private void ClientConnectedHandler(object sender, ClientConnectedEventArgs eventArgs)
        {
            try
            {
                lock (_clientsCountLock)
                {
                    // The count rises before the event is posted, so IsConnected is already true
                    // when subscribers receive it.
                    ConnectedClientsCount++;
                }
                OnClientConnected(eventArgs);

                // Starts a fresh instance to wait for the next client as soon as this one
                // connects; this is what lets more than one client connect.
                StartNamedPipeServer();
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        private void ClientDisconnectedHandler(object sender, ClientDisconnectedEventArgs eventArgs)
        {
            try
            {
                lock (_clientsCountLock)
                {
                    // Decremented before posting, mirroring the connect path, so subscribers
                    // already see the lower count.
                    ConnectedClientsCount--;
                }
                OnClientDisconnected(eventArgs);

                // ClientId is the instance Id, so it doubles as the pool key of the instance that
                // lost its client.
                StopNamedPipeServer(eventArgs.ClientId);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        private void MessageReceivedHandler(object sender, MessageReceivedEventArgs eventArgs)
        {
            try
            {
                // This only posts the event. Exceptions thrown by subscribers surface later on the
                // synchronization context, not in this catch.
                OnMessageReceived(eventArgs);
            }
            catch (Exception ex)
            {
                _log.WriteLine(ex, LogErrorSeverity.Error);
            }
        }

        #endregion Event Handlers
    }
}
