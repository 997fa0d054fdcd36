/*
 * Wraps the HTTP calls a client makes to a server: registering a software vault, fetching a
 * challenge and a token, and the mobile FIDO2 sign-up and sign-in option and submission endpoints.
 * Every method normalizes the server URL, appends a fixed relative path, and, for the mobile
 * endpoints, a token. It then sends the request through a new HttpClient and reads the body as a
 * string. Success yields true, the body, or parsed options. Failures become exceptions: BadRequest
 * maps to RegistrationFailed, and most other statuses to a HesException with ProcessingError
 * carrying the status and body. The logger is the only shared state.
 */
using Fido2NetLib;
using CyneZa.Communication.DTO;
using CyneZa.Exceptions;
using CyneZa.Utils;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.Client;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;
using Valvavan.SDK.Communication.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyneZa.Communication
{
    public class HesApiRequests : IHesApiRequests
    {
        /// <summary>
        /// The identity paths are appended as-is, with nothing after them.
        /// </summary>
        private const string REGISTER_REQUEST = "api/Identity/RegisterSoftwareVault";
        private const string CHALLENGE_REQUEST = "api/Identity/TokenChallenge";
        private const string TOKEN_REQUEST = "api/Identity/SoftwareVaultToken";

        /// <summary>
        /// The mobile paths end in "/" because each call appends the token directly as the last
        /// path segment.
        /// </summary>
        private const string SIGNUP_OPTIONS_REQUEST = "api/mobile/signup-options/";
        private const string SIGNUP_REQUEST = "api/mobile/signup/";
        private const string SIGNIN_OPTIONS_REQUEST = "api/mobile/signin-options/";
        private const string SIGNIN_REQUEST = "api/mobile/signin/";


        private readonly ILogger<HesApiRequests> _logger;

        public HesApiRequests(ILogger<HesApiRequests> logger)
        {
            _logger = logger;
        }

        public async Task<bool> RegisterSoftwareVaultRequest(string serverUrl, SoftwareVaultRegisterDTO softwareVaultRegisterDto)
        {
            _logger.LogInformation($"Calling {nameof(RegisterSoftwareVaultRequest)} api on server {serverUrl} with data:\n" +
                $"{JsonSerializer.Serialize(softwareVaultRegisterDto.GetLoggingObject())}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{REGISTER_REQUEST}";
            string jsonRequest = JsonSerializer.Serialize(softwareVaultRegisterDto);

            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            // Only this call replaces the Accept header to request JSON; the other methods send
            // the HttpClient defaults.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            using HttpResponseMessage response = await httpClient.PostAsync(uri, httpContent);
            _logger.LogInformation($"Finished {nameof(RegisterSoftwareVaultRequest)} {response.StatusCode} {response.ReasonPhrase}");
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // On failure the body is read so that a structured server error can surface its own
            // code and message.
            var errorContent = await response.Content.ReadAsStringAsync();

            try
            {
                // If the body parses as a HesResponse with a non-Ok code, that code is thrown as a
                // HesException. If it parses with an Ok code, control falls through to the generic
                // exception after the catch.
                DeserializeAndThrowException(errorContent);
            }
            catch (System.Text.Json.JsonException)
            {
                // A body that is not JSON, such as an HTML error page, ends in the same generic
                // exception as the Ok case, built from the reason phrase and status.
                throw new HesApiRequestFailedException(serverUrl, response.ReasonPhrase, response.StatusCode);
            }

            throw new HesApiRequestFailedException(serverUrl, response.ReasonPhrase, response.StatusCode);
        }

        public async Task<string> GetChallengeRequest(string serverUrl)
        {
            _logger.LogInformation($"Calling {nameof(GetChallengeRequest)} api on server {serverUrl}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{CHALLENGE_REQUEST}";
            using HttpClient httpClient = new HttpClient();
            using HttpResponseMessage response = await httpClient.GetAsync(uri);

            string content = await response.Content.ReadAsStringAsync();
            // The body counts as a valid challenge only if it is valid Base64 that decodes into
            // the 24-byte scratch buffer. A 32-character string (24 bytes) passes, while a
            // 44-character one (32 bytes) returns false even though it is well-formed. The decoded
            // bytes are discarded.
            bool isBase64String = Convert.TryFromBase64String(content, new Span<byte>(new byte[24]), out _);
            _logger.LogInformation($"Finished {nameof(GetChallengeRequest)} {response.StatusCode}");
            if (response.IsSuccessStatusCode && isBase64String)
            {
                return content;
            }

            // A successful status with a body that fails the Base64 check is reported the same way
            // as BadRequest.
            if (response.StatusCode == HttpStatusCode.BadRequest || !isBase64String)
            {
                throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
            }
            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {content}");
        }

        public async Task<string> GetTokenRequest(string serverUrl, TokenCredentialsDTO tokenCredentialsDTO)
        {
            _logger.LogInformation($"Calling {nameof(GetTokenRequest)} api on server {serverUrl} with data:\n" +
                $"{JsonSerializer.Serialize(tokenCredentialsDTO.GetLoggingObject())}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{TOKEN_REQUEST}";
            string jsonRequest = JsonSerializer.Serialize(tokenCredentialsDTO);

            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            using HttpResponseMessage response = await httpClient.PostAsync(uri, httpContent);

            string responseBody = await response.Content.ReadAsStringAsync();
            _logger.LogInformation($"Finished {nameof(GetTokenRequest)} {response.StatusCode}");
            if (response.IsSuccessStatusCode)
            {
                // The raw response body is returned unparsed as the token string.
                return responseBody;
            }


            try
            {
                // The error handling matches registration, except that both the non-JSON case and
                // the Ok-code fall-through raise ProcessingError with the status and full body
                // instead of the request-failed exception.
                DeserializeAndThrowException(responseBody);
            }
            catch (System.Text.Json.JsonException)
            {
                throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
            }

            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
        }

        public async Task<CredentialCreateOptions> GetSignUpOptionsRequest(string serverUrl, string token)
        {
            _logger.LogInformation($"Calling GetSignupOptionsRequest api on server {serverUrl}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{SIGNUP_OPTIONS_REQUEST}{token}";

            using HttpClient httpClient = new HttpClient();

            using HttpResponseMessage response = await httpClient.GetAsync(uri);

            var responseBody = await response.Content.ReadAsStringAsync();

            // The full response body is logged on both success and failure.
            _logger.LogInformation($"Finished GetSignupOptionsRequest {response.StatusCode} {responseBody}");
            if (response.IsSuccessStatusCode)
            {
                // A success response that FromJson turns into null is treated like a BadRequest.
                var result = CredentialCreateOptions.FromJson(responseBody);
                if (result != null)
                {
                    return result;
                }
                else
                {
                    throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
                }
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
            }

            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
        }

        public async Task<bool> Fido2SignUpRequest(string serverUrl, string token, string jsonRequest)
        {
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{SIGNUP_REQUEST}{token}";

            // The caller supplies the body already serialized. It is logged and sent unchanged,
            // unlike the sign-in call, which serializes its own DTO.
            _logger.LogInformation($"Calling Fido2SignupRequest api on server {serverUrl} {jsonRequest}");

            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
            using HttpClient httpClient = new HttpClient();

            using HttpResponseMessage response = await httpClient.PostAsync(uri, httpContent);

            var responseBody = await response.Content.ReadAsStringAsync();

            _logger.LogInformation($"Finished Fido2SignupRequest {response.StatusCode} {responseBody}");
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
            }

            // Statuses other than success and BadRequest, such as 401 or 500, carry the status and
            // body in the exception.
            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
        }

        public async Task<AssertionOptions> GetSignInOptionsRequest(string serverUrl, string token)
        {
            _logger.LogInformation($"Calling {nameof(GetSignInOptionsRequest)} api on server {serverUrl}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{SIGNIN_OPTIONS_REQUEST}{token}";

            using HttpClient httpClient = new HttpClient();
            using HttpResponseMessage response = await httpClient.GetAsync(uri);
            var responseBody = await response.Content.ReadAsStringAsync();

            _logger.LogInformation($"Finished {nameof(GetSignInOptionsRequest)} {response.StatusCode}");
            if (response.IsSuccessStatusCode)
            {
                // As in sign-up options, a null parse result maps to RegistrationFailed.
                var result = AssertionOptions.FromJson(responseBody);
                if (result != null)
                {
                    return result;
                }
                else
                {
                    throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
                }
            }

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
            }

            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
        }

        public async Task<bool> Fido2SignInRequest(string serverUrl, string token, CyneZaSignInRequest request, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation($"Calling {nameof(Fido2SignInRequest)} api on server {serverUrl}");
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            string uri = $"{serverUrl}{SIGNIN_REQUEST}{token}";
            string jsonRequest = JsonSerializer.Serialize(request);

            var httpContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            using HttpClient httpClient = new HttpClient();
            using HttpResponseMessage response = await httpClient.PostAsync(uri, httpContent, cancellationToken);

            // The body is read before the status check so that it is available for the
            // ProcessingError message.
            var responseBody = await response.Content.ReadAsStringAsync();

            _logger.LogInformation($"Finished {nameof(Fido2SignInRequest)} {response.StatusCode}");
            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ValvavanException(ValvavanErrorCode.RegistrationFailed);
            }

            throw new HesException(ValvavanErrorCode.ProcessingError, $"{response.StatusCode}: {responseBody}");
        }

        /// <summary>
        /// Throws only when the body deserializes to a HesResponse whose code is not Ok. It returns
        /// normally for an Ok code, and lets JsonException escape for non-JSON input so that
        /// callers can choose their fallback.
        /// </summary>
        private void DeserializeAndThrowException(string serializedHesResponse)
        {
            HesResponse hesResponse = JsonSerializer.Deserialize<HesResponse>(serializedHesResponse);
            if (hesResponse.Code != ValvavanErrorCode.Ok)
            {
                throw new HesException(hesResponse.Code, hesResponse.Message);
            }
        }
    }
}
