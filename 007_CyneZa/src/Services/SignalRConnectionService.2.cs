/*
 * Keeps one SignalR client connection per SSO account id, creating and starting it on the first
 * request and reusing it after that. A FIDO2 credential for the account must exist before any
 * connection is returned, even one that is already cached. StopSignalRConnection removes entries
 * from the shared dictionary after unsubscribing and stopping the connection. The state-change
 * handler also removes entries when a connection reports Disconnected or WaitingForNetwork. Each
 * new connection gets its token provider and logger from the service provider.
 */
using CyneZa.Communication.Authorization;
using CyneZa.Communication;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Services;
using Valvavan.SDK.Communication.HES.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Services
{
    /// <summary>
    /// Handles all SignalrClientConnections.
    /// Creates or returns existing SignalrClientConnection by accountId.
    /// Removes SignalrClientConnection when its SignalR connection drops.
    /// </summary>
    class SignalRConnectionService: ISignalRConnectionService
    {
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<SignalRConnectionService> _logger;
        /// <summary>
        /// Keyed by SSO account id, not by server URL, so a second call for the same account with a
        /// different URL returns the existing connection.
        /// </summary>
        private readonly Dictionary<string, SignalRClientConnection> _serverConnections = new();

        public SignalRConnectionService(
            IAuthenticatorFido2CredentialsService fido2CredentialsService, 
            IDiagnosticService diagnosticService, 
            IServiceProvider serviceProvider,
            ILogger<SignalRConnectionService> logger)
        {
            _fido2CredentialsService = fido2CredentialsService;
            _diagnosticService = diagnosticService;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }        
        public async Task<SignalRClientConnection?> GetOrCreateSignalRConnection(string serverUrl, string sSOAccountId)
        {
            // Get FIDO2 credential
            var fido2Credential = await _fido2CredentialsService.GetFido2Credential(sSOAccountId);
            // The credential check runs before the dictionary lookup, so an account without a
            // credential fails with a localized error even when it has a cached connection.
            if (fido2Credential == null)
                throw new LocalizationException("Toast.Error.Authorization");

            // If there is already created and started SignalrClientConnection for this SsoAccountId then we return that connection
            if (_serverConnections.TryGetValue(sSOAccountId, out SignalRClientConnection? signalRClientConnection))
            {
                _logger.LogInformation("SignalR connection client for server {0} is already started. Returning existing item with connection Id {1}", serverUrl, signalRClientConnection.GetConnectionId());
                return signalRClientConnection;
            }

            // Create and start new
            var signalRConnection = GetSignalRClientConnection();
            // Initialize runs before Start. Start is awaited before the handler is attached and
            // the entry is added, so an exception while starting leaves nothing in the dictionary.
            signalRConnection.Initialize(serverUrl, sSOAccountId);
            await signalRConnection.Start(null);
            // Handle connection state changes
            signalRConnection.ConnectionStateChanged += SignalRConnection_ConnectionStateChanged;

            // Add to collection
            _serverConnections.Add(sSOAccountId, signalRConnection);

            _logger.LogInformation("Created SignalR connection client for server: {0}", serverUrl);
            return signalRConnection;
        }

        private void SignalRConnection_ConnectionStateChanged(object? sender, HesConnectionState state)
        {
            // if connection is no longer available
            if (state == HesConnectionState.Disconnected || state == HesConnectionState.WaitingForNetwork)
            {
                // The handler is shared by every connection, so the sender tells which one
                // changed. Removal uses its AuthCredentialsId, which must equal the account id
                // used as the dictionary key for the entry to be found.
                var signalRConnection = sender as SignalRClientConnection;
                if(signalRConnection != null)
                {
                    _serverConnections.Remove(signalRConnection.AuthCredentialsId);
                    _logger.LogInformation("Removed SignalR connection client for server after disconnecting by SignalR logic: {0}", signalRConnection.Address);
                }
            }
        }

        public async Task StopSignalRConnection(string serverAddress, string sSOAccountId)
        {
            // An unknown account id does nothing, and serverAddress is used only in the log
            // message.
            if(_serverConnections.TryGetValue(sSOAccountId, out SignalRClientConnection? signalRClientConnection)) 
            {
                // Unsubscribing before Stop keeps any state change raised while stopping from
                // reaching the removal handler, and the entry is removed explicitly below.
                signalRClientConnection.ConnectionStateChanged -= SignalRConnection_ConnectionStateChanged;
                await signalRClientConnection.Stop();
                _serverConnections.Remove(sSOAccountId);
                _logger.LogInformation("Stopped and removed SignalR connection client for server: {0}", serverAddress);
            }
        }

        private SignalRClientConnection GetSignalRClientConnection()
        {
            // A token provider and logger are resolved for each new connection. GetRequiredService
            // throws if either one is not registered.
            var authTokenProvider = _serviceProvider.GetRequiredService<IAuthTokenProvider>();
            var signalRLogger = _serviceProvider.GetRequiredService<ILogger<SignalRClientConnection>>();
            return new SignalRClientConnection(authTokenProvider, _diagnosticService, signalRLogger);
        }
    }
}
