using CyneZa.Communication.Authorization;
using CyneZa.Communication.DTO;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Communication
{
    /// <summary>
    /// SignalR connection of one legacy (HES) SSO account to its server hub. Hub methods answer
    /// with a HesResponse; a code other than Ok throws HesException.
    /// </summary>
    public class HesMobileConnection
    {
        private const string HUB_PATH = "mobileClientHub";

        private readonly IHesAuthTokenProvider _authTokenProvider;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<HesMobileConnection> _log;

        private HubConnection _connection;
        private bool _stopped;

        /// <summary>Raised with the message as it arrived (a JSON string in a JsonElement).</summary>
        public event EventHandler<object> MessageReceived;
        public event EventHandler ConnectionStateChanged;
        /// <summary>Raised with the SSO account id when the server closed the connection.</summary>
        public event EventHandler<string> ConnectionInterruptedByServer;

        public string Address { get; private set; }
        public string SSOAccountId { get; private set; }
        public bool IsConnected => _connection?.State == HubConnectionState.Connected;

        public HesMobileConnection(IHesAuthTokenProvider authTokenProvider, IDiagnosticService diagnosticService, ILogger<HesMobileConnection> log)
        {
            _authTokenProvider = authTokenProvider;
            _diagnosticService = diagnosticService;
            _log = log;
        }

        public void Initialize(string address, ValvavanSSOAccountModel ssoAccountModel)
        {
            Address = address;
            SSOAccountId = ssoAccountModel.Id;
            _authTokenProvider.Initialize(address, ssoAccountModel);
        }

        public async Task Start(string address = null)
        {
            if (!string.IsNullOrEmpty(address))
                Address = address;

            _stopped = false;
            if (_connection != null)
                await CloseConnection();

            var hubAddress = Address;
            StringUtils.EnsureTrailingChar(ref hubAddress, "/");
            _log.LogInformation("Connecting to HES hub at " + hubAddress);

            var connection = new HubConnectionBuilder()
                .WithUrl(hubAddress + HUB_PATH, options => options.AccessTokenProvider = () => _authTokenProvider.GetToken())
                .Build();
            connection.On<object>("ReceiveMessage", OnReceivedMessage);
            connection.Closed += Connection_Closed;
            _connection = connection;

            try
            {
                await connection.StartAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Connecting to HES hub at " + hubAddress + " failed");
                _diagnosticService.TrackError(ex);
                _authTokenProvider.Revoke();
                throw new ValvavanException(ValvavanErrorCode.ConnectionFailed, ex.Message);
            }

            _log.LogInformation("Connected to HES hub at " + hubAddress);
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the connection for good; the server closing it no longer counts as an interruption.
        /// </summary>
        public async Task Clear()
        {
            _stopped = true;
            await CloseConnection();
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task SendMessage(string recipientId, string message)
        {
            EnsureConnected();
            var response = await _connection.InvokeAsync<HesResponse>("SendMessage", recipientId, message);
            ThrowIfFailed(response);
        }

        public async Task SoftwareVaultAuth(string sessionId, string softwareVaultId, string userId)
        {
            EnsureConnected();
            var authDto = new SoftwareVaultAuthDTO
            {
                SessionId = sessionId,
                SoftwareVaultId = softwareVaultId,
                UserId = userId
            };
            var response = await _connection.InvokeAsync<HesResponse>("SoftwareVaultAuth", authDto);
            ThrowIfFailed(response);
        }

        public async Task UpdateSoftwareVaultInfo(string softwareVaultId, string model, string clientAppVersion, string os)
        {
            EnsureConnected();
            var infoDto = new SoftwareVaultInfoDTO
            {
                Id = softwareVaultId,
                Model = model,
                ClientAppVersion = clientAppVersion,
                OS = os
            };
            var response = await _connection.InvokeAsync<HesResponse>("UpdateSoftwareVaultInfo", infoDto);
            ThrowIfFailed(response);
        }

        public async Task<WorkstationPasswordlessLogonSettingsDTO> GetPasswordlessLogonSettings(string fullDomain)
        {
            EnsureConnected();
            var response = await _connection.InvokeAsync<HesResponse<WorkstationPasswordlessLogonSettingsDTO>>
                ("GetWorkstationPasswordlessLogonSettings", fullDomain);
            ThrowIfFailed(response);
            return response.Data;
        }

        /// <summary>
        /// Returns null when the server could not sign the request.
        /// </summary>
        public async Task<EntraIdWorkstationPasswordlessSigningResponse> GetCertificateFromServer(string tenantId, string csr)
        {
            EnsureConnected();
            var request = new EntraIdWorkstationPasswordlessSigningRequest
            {
                CsrPem = csr,
                TenantId = tenantId
            };
            var response = await _connection.InvokeAsync<HesResponse<EntraIdWorkstationPasswordlessSigningResponse>>
                ("SignEntraIdWorkstationCSR", request);
            if (response.Code != ValvavanErrorCode.Ok)
            {
                _log.LogError(response.Message);
                return null;
            }
            return response.Data;
        }

        private void EnsureConnected()
        {
            if (!IsConnected)
                throw new ValvavanException(ValvavanErrorCode.HesNotConnected);
        }

        private static void ThrowIfFailed(HesResponse response)
        {
            if (response.Code != ValvavanErrorCode.Ok)
                throw new HesException(response.Code, response.Message);
        }

        private void OnReceivedMessage(object message)
        {
            try
            {
                MessageReceived?.Invoke(this, message);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while handling a message from HES");
                _diagnosticService.TrackError(ex);
            }
        }

        private async Task Connection_Closed(Exception exception)
        {
            _log.LogInformation("HES connection for account " + SSOAccountId + " closed: " + exception?.Message);
            await CloseConnection();
            _authTokenProvider.Revoke();
            ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
            if (!_stopped)
                ConnectionInterruptedByServer?.Invoke(this, SSOAccountId);
        }

        private async Task CloseConnection()
        {
            var connection = _connection;
            _connection = null;
            if (connection == null)
                return;

            connection.Closed -= Connection_Closed;
            try
            {
                await connection.StopAsync();
                await connection.DisposeAsync();
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Error while closing the HES connection");
            }
        }
    }
}
