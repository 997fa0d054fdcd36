/*
 * Keeps one started SignalR client connection per SSO account id, creating it on demand and
 * dropping it when it ends. Creation first requires a FIDO2 credential for the account. It then
 * runs under a single-slot semaphore, so two concurrent callers cannot both build and start a
 * connection for the same account. The dictionary is also guarded by a lock on itself, because the
 * state-change handler and the stop path use it outside the semaphore. An entry leaves the map
 * when the caller stops it, or when its connection reports a disconnected or expired-token state.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CyneZa.Communication;
using System.Collections.Generic;
using CyneZa.Communication.Authorization;
using System;
using CyneZa.Exceptions;
using Valvavan.SDK.Communication.HES.Client;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Services;
using Newtonsoft.Json.Linq;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Services
{
    class SignalRConnectionService : ISignalRConnectionService
    {
        /// <summary>
        /// Keyed by SSO account id, not by server URL, so a request for another server under the
        /// same account returns the existing connection.
        /// </summary>
        private readonly Dictionary<string, SignalRClientConnection> _serverConnections = new Dictionary<string, SignalRClientConnection>();
        private readonly SemaphoreSlim _createLock = new SemaphoreSlim(1, 1);
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<SignalRConnectionService> _logger;

        public SignalRConnectionService(IAuthenticatorFido2CredentialsService fido2CredentialsService, IDiagnosticService diagnosticService, IServiceProvider serviceProvider, ILogger<SignalRConnectionService> logger)
        {
            _fido2CredentialsService = fido2CredentialsService;
            _diagnosticService = diagnosticService;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        public async Task<SignalRClientConnection> GetOrCreateSignalRConnection(string serverUrl, string sSOAccountId)
        {
            // The credential check runs before the lock is taken. A missing credential throws a
            // localized authorization error and creates nothing.
            var fido2Credential = await _fido2CredentialsService.GetFido2Credential(sSOAccountId);
            if (fido2Credential is null)
            {
                throw new LocalizationException("Toast.Error.Authorization");
            }

            await _createLock.WaitAsync();
            try
            {
                // The lookup uses only the account id. On this path serverUrl is used just for
                // logging.
                if (TryGetConnection(sSOAccountId, out SignalRClientConnection signalRConnection))
                {
                    _logger.LogInformation("SignalR connection client for server {0} is already started. Returning existing item with connection Id {1}",
                        serverUrl, signalRConnection.GetConnectionId());
                    return signalRConnection;
                }

                signalRConnection = GetSignalRClientConnection();
                signalRConnection.Initialize(serverUrl, sSOAccountId);
                // Start is awaited before the handler is attached and before the connection is
                // stored. If Start throws, the exception propagates, the semaphore is still
                // released, and the map is unchanged.
                await signalRConnection.Start();

                signalRConnection.ConnectionStateChanged += SignalRConnection_ConnectionStateChanged;

                // This lock is needed in addition to the semaphore because the state handler and
                // StopSignalRConnection change the map without holding the semaphore.
                lock (_serverConnections)
                {
                    _serverConnections[sSOAccountId] = signalRConnection;
                }
                _logger.LogInformation("Created SignalR connection client for server: {0}", serverUrl);
                return signalRConnection;
            }
            finally
            {
                _createLock.Release();
            }
        }

        private bool TryGetConnection(string sSOAccountId, out SignalRClientConnection signalRConnection)
        {
            lock (_serverConnections)
            {
                return _serverConnections.TryGetValue(sSOAccountId, out signalRConnection);
            }
        }

        /// <summary>
        /// Only expired-token and disconnected states evict the entry; other states leave it in
        /// place. Removal uses the sender's AuthCredentialsId, so it evicts only if that id equals
        /// the account id used as the key.
        /// </summary>
        private void SignalRConnection_ConnectionStateChanged(object sender, HesConnectionState state)
        {
            if (state == HesConnectionState.ServerTokenExpired || state == HesConnectionState.Disconnected)
            {
                if (sender is SignalRClientConnection signalRConnection)
                {
                    lock (_serverConnections)
                    {
                        _serverConnections.Remove(signalRConnection.AuthCredentialsId);
                    }
                    _logger.LogInformation("Removed SignalR connection client for server after disconnecting by SignalR logic: {0}", signalRConnection.Address);
                }
            }
        }

        /// <summary>
        /// Does not take the creation semaphore, and an unknown account is a no-op. Unsubscribing
        /// before Stop means state changes raised by Stop are not handled here; the entry is
        /// removed explicitly afterwards.
        /// </summary>
        public async Task StopSignalRConnection(string serverAddress, string sSOAccountId)
        {
            if (TryGetConnection(sSOAccountId, out SignalRClientConnection signalRConnection))
            {
                signalRConnection.ConnectionStateChanged -= SignalRConnection_ConnectionStateChanged;
                await signalRConnection.Stop();
                lock (_serverConnections)
                {
                    _serverConnections.Remove(sSOAccountId);
                }
                _logger.LogInformation("Stopped and removed SignalR connection client for server: {0}", serverAddress);
            }
        }

        /// <summary>
        /// Builds a new, uninitialized connection on each call and resolves its token provider and
        /// logger from the container at that time. The caller must call Initialize and then Start.
        /// </summary>
        private SignalRClientConnection GetSignalRClientConnection()
        {
            var authTokenProvider = _serviceProvider.GetRequiredService<IAuthTokenProvider>();
            var tokenLogger = _serviceProvider.GetRequiredService<ILogger<SignalRClientConnection>>();

            var signalRConnection = new SignalRClientConnection(authTokenProvider, _diagnosticService, tokenLogger);
            return signalRConnection;
        }
    }
}
