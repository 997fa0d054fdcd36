/*
 * Keeps one SignalR hub connection to a server and exposes a few request methods over it.
 * Initialize passes the address and credentials id to the token provider. Start builds a fresh
 * HubConnection, replacing any previous one, and waits a bounded time for it to connect; state
 * changes are reported through ConnectionStateChanged. Incoming "ReceiveMessage" calls are raised
 * as MessageReceived, and the send and query methods invoke hub methods and turn failed responses
 * into exceptions or null. HTTP requests made through the connection's message handler go through
 * SignalRMessageHandler, which adds a bearer token and resends once after a 401.
 */
using CyneZa.Communication.Authorization;
using CyneZa.Communication.DTO;
using CyneZa.Communication.DTO.Responses;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Exceptions;
using CyneZa.Interfaces.Services;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.Client;
using Valvavan.SDK.Communication.Utils;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Communication
{
    public class SignalRClientConnection
    {
        private readonly ILogger<SignalRClientConnection> _log;
        private readonly IAuthTokenProvider _authTokenProvider;
        private readonly IDiagnosticService _diagnosticService;

        /// <summary>
        /// Backing field for ConnectionState; every write in this class goes through the property
        /// so the change is logged and raised, while the request methods read it directly.
        /// </summary>
        private HesConnectionState _hubConnectionState;
        private HubConnection _connection;
        public event EventHandler<HesConnectionState> ConnectionStateChanged;
        public event EventHandler<TransferDataObject> MessageReceived;

        /// <summary>
        /// Set by Stop and cleared by Start, so a Connect already past StartAsync can see that a
        /// stop was requested and return false instead of reporting Connected.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// 0 means no Start is running and 1 means one is; it is swapped atomically so concurrent
        /// Start calls cannot both connect.
        /// </summary>
        private int _startLock = 0;
        public HesConnectionState ConnectionState
        {
            get => _hubConnectionState;
            // Assigning the current value does nothing, so setting Connected twice logs and raises
            // ConnectionStateChanged only once.
            set
            {
                if (_hubConnectionState != value)
                {
                    _hubConnectionState = value;
                    _log.LogInformation($"SignalRClient connection with address {Address} state changed to {value}");
                    ConnectionStateChanged?.Invoke(this, _hubConnectionState);
                }
            }
        }
        /// <summary>
        /// ConnectionState is tested first, so _connection is read only when this class's own state
        /// is Connected.
        /// </summary>
        public bool IsConnected => ConnectionState == HesConnectionState.Connected && _connection.State == HubConnectionState.Connected;
        public string Address { get; set; }
        public string AuthCredentialsId { get; set;}

        public SignalRClientConnection(
            IAuthTokenProvider authTokenProvider,
            IDiagnosticService diagnosticService,
            ILogger<SignalRClientConnection> log)
        {
            
            _log = log;
            _authTokenProvider = authTokenProvider;
            _diagnosticService = diagnosticService;
        }


        /// <summary>
        /// Start without an argument later connects to the Address stored here.
        /// </summary>
        public void Initialize(string address, string authCredentialsId)
        {
            Address = address;
            AuthCredentialsId = authCredentialsId;

            _authTokenProvider.Initialize(address, AuthCredentialsId);
        }

        private HubConnection GetNewHubConnection(string address)
        {
            _log.LogInformation("Initializing new hub connection with following base address: " + address);
            // The hub path is appended after a trailing slash is ensured, so both "x" and "x/"
            // become "x/mobileHub".
            StringUtils.EnsureTrailingChar(ref address, "/");
            HubConnection newConnection = new HubConnectionBuilder()
                .WithUrl($"{address}mobileHub", options =>
                {
                    // The provider is asked again each time the client needs a token, not once
                    // when the connection is built.
                    options.AccessTokenProvider = () => _authTokenProvider.GetToken();
                    options.HttpMessageHandlerFactory = (handler) =>
                    {
                        return new SignalRMessageHandler(
                            handler,
                            _authTokenProvider);
                    };
                }).Build();

            // Handlers are registered on every new connection because Connect discards the old one
            // along with its registrations.
            newConnection.On<TransferDataObject>("ReceiveMessage", OnReceivedMessage);

            // Detached again in CloseConnection and ClearConnection before stopping, so a
            // deliberate stop does not run Connection_Closed.
            newConnection.Closed += Connection_Closed;
            return newConnection;
        }

        /// <summary>
        /// Returns false at once if another Start holds the lock, true after a successful connect;
        /// a false result from Connect becomes ValvavanException(ConnectionFailed), and exceptions
        /// rethrown by Connect pass through unchanged.
        /// </summary>
        public async Task<bool> Start(string address = null)
        {
            if (Interlocked.CompareExchange(ref _startLock, 1, 0) == 0)
            {
                try
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        Address = address;
                    }
                    // Cleared before connecting so a Stop from an earlier session does not abort
                    // this attempt.
                    _stopped = false;
                    // Connect is given 15000 ms to finish.
                    var connected = await DotNETUtils.TimeoutAfter(Connect(), 15000);

                    if (!connected)
                        throw new ValvavanException(ValvavanErrorCode.ConnectionFailed);

                    return true;
                }
                catch (TimeoutException)
                {
                    // Stop sets _stopped, closes and disposes the current connection and sets
                    // state Closed before ConnectionFailed is thrown.
                    await Stop();
                    throw new ValvavanException(ValvavanErrorCode.ConnectionFailed);
                }
                finally
                {
                    // Released in finally so a failed or timed-out attempt still lets a later
                    // Start through.
                    Interlocked.Exchange(ref _startLock, 0);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true after connecting, false when stopped meanwhile or on an unclassified
        /// exception; authorization and HTTP failures set state, track the error, revoke the token
        /// and rethrow.
        /// </summary>
        private async Task<bool> Connect()
        {
            _log.LogInformation($"SignalRClient ConnectionState: {ConnectionState}, HubConnectionState: {_connection?.State}");
            try
            {
                if (_connection != null)
                {
                    // The previous connection is stopped and disposed first; errors here fall into
                    // the catch blocks below.
                    await ClearConnection(_connection);
                }

                _connection = GetNewHubConnection(Address);

                _log.LogInformation("Connecting to SignalR server at " + Address);
                
                await _connection.StartAsync().ConfigureAwait(false);
                await Task.Delay(500); //Allow transitional state

                // Checked after the delay, so a Stop that came during StartAsync or the delay wins
                // over the success path.
                if (_stopped)
                {
                    _log.LogInformation("Interrupted connection procedure by stopping it");
                    return false;
                }

                ConnectionState = HesConnectionState.Connected;               

                _log.LogInformation("Successfully connected to SignalR server at " + Address);

                return true;
            }
            catch (ServerActionException e)
            {
                ConnectionState = HesConnectionState.Error;
                _log.LogError("SignalR server refused connection because this can't be authorized: " + e.Message);
                OnError(e, e.Message);
                _authTokenProvider.Revoke();
                throw;
            }
            catch (HttpRequestException e) when ((int?)e.StatusCode == 401)
            {
                ConnectionState = HesConnectionState.Error;
                _log.LogError("SignalR server refused connection because this can't be authorized: " + e.Message);
                OnError(e, e.Message);
                _authTokenProvider.Revoke();
                throw;
            }
            catch (HttpRequestException e)
            {
                ConnectionState = HesConnectionState.NoInternetConnection;
                _log.LogError("Unable to connect to SignalR server due to lack of internet connection: " + e.Message);
                OnError(e, e.Message);
                _authTokenProvider.Revoke();
                throw;
            }
            catch (Exception e)
            {
                ConnectionState = HesConnectionState.NoInternetConnection;
                _log.LogError("Connect to the SignalR server failed: " + e.Message);
                OnError(e);
                while (e.InnerException != null)
                {
                    _log.LogError("Hub error inner exception: " + e.InnerException.Message);
                    e = e.InnerException;
                }
                return false;
            }
        }

        public async Task Stop()
        {
            _log.LogInformation($"[{GetConnectionId()}] Stopping server connection with url: {Address}");
            _stopped = true;
            await CloseConnection(true).ConfigureAwait(false);
        }

        public string GetConnectionId()
        {
            return _connection?.ConnectionId;
        }

        /// <summary>
        /// The field is cleared before the await so other callers see no connection while this one
        /// is being stopped; stop and dispose errors are logged, not thrown.
        /// </summary>
        private async Task CloseConnection(bool changeState = true)
        {
            HubConnection connection = _connection;
            _connection = null;

            try
            {
                if (connection != null)
                {
                    connection.Closed -= Connection_Closed;
                    await connection.StopAsync().ConfigureAwait(false);
                    await connection.DisposeAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"[{GetConnectionId()}] Error happened");
            }

            if (changeState)
                ConnectionState = HesConnectionState.Closed;
        }

        /// <summary>
        /// Runs only when the hub closes on its own, since deliberate closes detach it first;
        /// subscribers see Disconnected and then Closed, and the token is revoked.
        /// </summary>
        private async Task Connection_Closed(Exception arg)
        {
            try
            {
                ConnectionState = HesConnectionState.Disconnected;
                await CloseConnection(true).ConfigureAwait(false);
                _authTokenProvider.Revoke();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"[{GetConnectionId()}] Error happened");
            }
        }

        /// <summary>
        /// Unlike CloseConnection, failures propagate to the caller and the state is set to
        /// Disconnected rather than Closed.
        /// </summary>
        private async Task ClearConnection(HubConnection hubConnection)
        {
            ConnectionState = HesConnectionState.Disconnected;
            hubConnection.Closed -= Connection_Closed;
            await hubConnection.StopAsync();
            await hubConnection.DisposeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The tracked reason uses errorMessage when it is non-empty, otherwise the exception's own
        /// message.
        /// </summary>
        private void OnError(Exception ex, string errorMessage = "")
        {
            _diagnosticService.TrackError(ex, new Dictionary<string, string>
            {
                {"reason", $"Connect to the SignalR server failed: " + (string.IsNullOrEmpty(errorMessage) ? ex.Message : errorMessage)}
            });
        }

        /// <summary>
        /// Subscriber exceptions are caught, logged and tracked here so they do not propagate into
        /// the hub client's handler invocation.
        /// </summary>
        private void OnReceivedMessage(TransferDataObject obj)
        {
            try
            {
                _log.LogInformation("Received message from SignalR connection");
                MessageReceived?.Invoke(this, obj);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, $"Exception happened on {obj.DataType} received");
                OnError(ex);
            }
        }

        public async Task SendMessage(string recipientId, TransferDataObject dto)
        {
            _log.LogInformation("Sending message: " + recipientId);

            // Copied to a local so a concurrent close that nulls the field cannot change which
            // connection is used below.
            var connection = _connection;
            // Only Disconnected or a missing connection is rejected; other states such as Error or
            // Closed pass if a connection object still exists.
            if (_hubConnectionState == HesConnectionState.Disconnected || connection == null)
                throw new ValvavanException(ValvavanErrorCode.ConnectionFailed);

            ValvavanResponse response = await connection.InvokeAsync<ValvavanResponse>("SendMessage", recipientId, dto).ConfigureAwait(false);

            // A failed server response becomes ServerActionException carrying the server's error
            // code and message.
            if (!response.Succeeded)
                throw new ServerActionException(response.ErrorCode, response.ErrorMessage);

            _log.LogInformation("Successfully sent message of type: " + dto.DataType);
        }

        public async Task<WorkstationLogonSettings> GetPasswordlessLogonSettings(string fullDomain)
        {
            _log.LogInformation("Getting passwordless logon configurations from HES");

            var connection = _connection;
            if (_hubConnectionState == HesConnectionState.Disconnected || connection == null)
                throw new ValvavanException(ValvavanErrorCode.ConnectionFailed);

            // Same guard and failure handling as SendMessage, but returns the response's Data on
            // success.
            var response = await connection.InvokeAsync<ValvavanResponse<WorkstationLogonSettings>>
                ("GetWorkstationPasswordlessLogonSettings", fullDomain);

            if (!response.Succeeded)
                throw new ServerActionException(response.ErrorCode, response.ErrorMessage);

            return response.Data;
        }
        
        public async Task<EntraIdWorkstationPasswordlessSigningResponse?> GetCertificateFromServer(string tenantId, string csr)
        {
            _log.LogInformation("Getting certificate from server for EntraID tenant " + tenantId);

            var connection = _connection;
            if (_hubConnectionState == HesConnectionState.Disconnected || connection == null)
                throw new ValvavanException(ValvavanErrorCode.ConnectionFailed);

            var request = new EntraIdWorkstationPasswordlessSigningRequest()
            {
                CsrPem = csr,
                TenantId = tenantId
            };

            var response = await connection.InvokeAsync<ValvavanResponse<EntraIdWorkstationPasswordlessSigningResponse>>
                ("SignEntraIdWorkstationCSR", request);

            // Unlike the other two calls, a server failure is logged and returns null instead of
            // throwing.
            if (!response.Succeeded)
            {
                _log.LogError(response.ErrorMessage);
                return null;
            }
                
            else
            {
                return response.Data;
            }                
        }
    }

    /// <summary>
    /// Adds the current bearer token to each outgoing request and, on a 401, resends the request
    /// once with a token obtained after revoking the old one.
    /// </summary>
    internal class SignalRMessageHandler : DelegatingHandler
    {
        private readonly IAuthTokenProvider _authTokenProvider;

        public SignalRMessageHandler(HttpMessageHandler innerHandler, IAuthTokenProvider authTokenProvider)
            : base(innerHandler)
        {
            _authTokenProvider = authTokenProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var token = await _authTokenProvider.GetToken();
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            var response = await base.SendAsync(request, cancellationToken);

            // If unauthorized, retry once after attempting to refresh token
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // Revoke runs before GetToken so the retry asks the provider again after
                // discarding the rejected token.
                _authTokenProvider.Revoke();
                token = await _authTokenProvider.GetToken();

                // The retry is sent as a copy rather than the original message instance; its
                // Authorization header is then replaced with the new token.
                var retryRequestMessage = await CloneHttpRequestMessageAsync(request);
                retryRequestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // The 401 response is disposed before being replaced, so only the retry's response
                // reaches the caller.
                response.Dispose();
                response = await base.SendAsync(retryRequestMessage, cancellationToken);
            }

            return response;
        }

        /// <summary>
        /// Body bytes are buffered into a MemoryStream rewound to 0 and wrapped as new content,
        /// then content headers, request headers (without validation) and options are copied.
        /// </summary>
        private async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Version = request.Version
            };

            if (request.Content != null)
            {
                var ms = new System.IO.MemoryStream();
                await request.Content.CopyToAsync(ms);
                ms.Position = 0;
                clone.Content = new StreamContent(ms);

                if (request.Content.Headers != null)
                {
                    foreach (var header in request.Content.Headers)
                    {
                        clone.Content.Headers.Add(header.Key, header.Value);
                    }
                }
            }

            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            foreach (var option in request.Options)
            {
                clone.Options.Set(new HttpRequestOptionsKey<object>(option.Key), option.Value);
            }

            return clone;
        }
    }
}
