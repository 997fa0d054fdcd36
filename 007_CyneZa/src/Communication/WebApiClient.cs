using CyneZa.Communication.DTO;
using CyneZa.Communication.DTO.Responses;
using CyneZa.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.Utils;

namespace CyneZa.Communication
{
    /// <summary>
    /// The server API of the app. Software vault registration and the FIDO2 sign-up/sign-in steps are
    /// the requests of HesApiRequests; every other request answers with a ValvavanResponse: a 401
    /// throws HttpRequestException (ExecuteAuthorizedRequestAsync then retries with a new token), a
    /// reply that did not succeed throws ServerActionException with the server's error code.
    /// </summary>
    public class WebApiClient : HesApiRequests, IWebApiClient
    {
        private const string HES3_MIGRATION_CHALLENGE_REQUEST = "api/mobile/hes3-migration-challenge";
        private const string HES3_MIGRATION_EXCHANGE_REQUEST = "api/mobile/hes3-migration-exchange";
        private const string JWT_OPTIONS_REQUEST = "api/mobile/jwt-options";
        private const string JWT_REQUEST = "api/mobile/jwt/";
        private const string SERVER_TASKS_REQUEST = "api/mobile/server-tasks";
        private const string ACKNOWLEDGE_SERVER_TASK_REQUEST = "api/mobile/server-task-acknowledge/";
        private const string NFC_PROTECTION_KEY_REQUEST = "api/mobile/nfc-protection-key";
        private const string WORKSTATION_STATE_REQUEST = "api/mobile/workstation-state/";
        private const string USER_PROFILE_REQUEST = "api/mobile/user-profile";
        private const string VERSION_COMPATIBILITY_REQUEST = "api/mobile/version-compatibility/";
        private const string PING_REQUEST = "api/mobile/ping";
        private const string VERIFY_ACCESS_REQUEST = "api/mobile/verify-access";

        private static readonly TimeSpan ReachabilityTimeout = TimeSpan.FromSeconds(10);

        private readonly ILogger<WebApiClient> _logger;

        public WebApiClient(ILogger<HesApiRequests> hesLogger, ILogger<WebApiClient> logger) : base(hesLogger)
        {
            _logger = logger;
        }

        public Task<bool> Fido2SignUpRequest(string serverUrl, string requestId, CyneZaSignUpRequest request)
        {
            return Fido2SignUpRequest(serverUrl, requestId, JsonSerializer.Serialize(request));
        }

        public Task<string> GetHes3MigrationChallengeAsync(string serverUrl)
        {
            return SendAsync<string>(HttpMethod.Get, serverUrl, HES3_MIGRATION_CHALLENGE_REQUEST);
        }

        public Task<string> Hes3MigrationExchangeAsync(string serverUrl, TokenCredentialsDTO tokenCredentialsDTO)
        {
            return SendAsync<string>(HttpMethod.Post, serverUrl, HES3_MIGRATION_EXCHANGE_REQUEST, body: tokenCredentialsDTO);
        }

        public Task<CyneZaJwtOptions> GetJwtOptionsRequest(string serverUrl, CancellationToken cancellationToken = default)
        {
            return SendAsync<CyneZaJwtOptions>(HttpMethod.Get, serverUrl, JWT_OPTIONS_REQUEST, cancellationToken: cancellationToken);
        }

        public Task<string> GetJwtRequest(string serverUrl, string token, CyneZaSignInRequest request, CancellationToken cancellationToken = default)
        {
            return SendAsync<string>(HttpMethod.Post, serverUrl, JWT_REQUEST + token, body: request, cancellationToken: cancellationToken);
        }

        public Task<List<ServerTask>> GetServerTasksRequestAsync(string serverUrl, string jwt)
        {
            return SendAsync<List<ServerTask>>(HttpMethod.Get, serverUrl, SERVER_TASKS_REQUEST, jwt);
        }

        public async Task<bool> AcknowledgeServerTaskRequestAsync(string serverUrl, string jwt, string taskId)
        {
            await SendAsync<object>(HttpMethod.Post, serverUrl, ACKNOWLEDGE_SERVER_TASK_REQUEST + taskId, jwt);
            return true;
        }

        public Task<string> GetNfcProtectionKey(string serverUrl, string jwt)
        {
            return SendAsync<string>(HttpMethod.Get, serverUrl, NFC_PROTECTION_KEY_REQUEST, jwt);
        }

        public Task<bool> GetWorkstationStateRequest(string serverUrl, string jwt, string workstationId)
        {
            return SendAsync<bool>(HttpMethod.Get, serverUrl, WORKSTATION_STATE_REQUEST + Uri.EscapeDataString(workstationId), jwt);
        }

        public Task<UserProfile> GetUserProfileAsync(string serverUrl, string jwt)
        {
            return SendAsync<UserProfile>(HttpMethod.Get, serverUrl, USER_PROFILE_REQUEST, jwt);
        }

        public Task<VersionCompatibilityResponse> GetVersionCompatibilityAsync(string serverUrl, string currentVersion)
        {
            return SendAsync<VersionCompatibilityResponse>(HttpMethod.Get, serverUrl, VERSION_COMPATIBILITY_REQUEST + Uri.EscapeDataString(currentVersion));
        }

        public async Task<bool> IsServerReachableAsync(string serverUrl, CancellationToken cancellationToken = default)
        {
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            using var httpClient = new HttpClient { Timeout = ReachabilityTimeout };
            try
            {
                // Any HTTP answer means the server is reachable, whatever its status.
                using var response = await httpClient.GetAsync(serverUrl + PING_REQUEST, cancellationToken);
                return true;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogInformation($"Server {serverUrl} is not reachable: {ex.Message}");
                return false;
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                _logger.LogInformation($"Server {serverUrl} did not answer within {ReachabilityTimeout.TotalSeconds} s");
                return false;
            }
        }

        public async Task<bool> VerifyAccessAsync(string serverUrl, string jwt)
        {
            await SendAsync<object>(HttpMethod.Get, serverUrl, VERIFY_ACCESS_REQUEST, jwt);
            return true;
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string serverUrl, string path, string jwt = null,
            object body = null, CancellationToken cancellationToken = default)
        {
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            _logger.LogInformation($"Calling {method} {path} on server {serverUrl}");

            using var request = new HttpRequestMessage(method, serverUrl + path);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (jwt != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
            if (body != null)
                request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType()), Encoding.UTF8, "application/json");

            using var httpClient = new HttpClient();
            using var response = await httpClient.SendAsync(request, cancellationToken);
            var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger.LogInformation($"Finished {method} {path} {response.StatusCode}");

            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                response.EnsureSuccessStatusCode();

            ValvavanResponse<T> valvavanResponse = null;
            try
            {
                valvavanResponse = JsonSerializer.Deserialize<ValvavanResponse<T>>(responseBody);
            }
            catch (JsonException)
            {
                // Not a ValvavanResponse: the status code decides below.
            }

            if (valvavanResponse == null)
            {
                response.EnsureSuccessStatusCode();
                throw new HttpRequestException($"Unexpected answer from {path}: {responseBody}", null, response.StatusCode);
            }

            if (!valvavanResponse.Succeeded)
                valvavanResponse.ThrowException();

            return valvavanResponse.Data;
        }
    }
}
