/*
 * Sends a workstation's HTTP calls to a HES server: registering the workstation, fetching a
 * challenge, and exchanging credentials for a token. Each method makes sure the server URL ends in
 * a slash, appends its fixed API path, and uses its own HttpClient for a single request. Failed
 * responses become exceptions. For a 400 response the body is parsed as a HesResponse, so that the
 * server's own error code can be raised.
 */
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.Utils;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.HES.Client
{
    public class HesApiRequests : IHesApiRequests
    {
        const string REGISTER_REQUEST = "api/identity/registerworkstation";
        const string CHALLENGE_REQUEST = "api/identity/tokenchallenge";
        const string TOKEN_REQUEST = "api/identity/workstationtoken";

        public HesApiRequests()
        { }

        public async Task RegisterWorkstationRequest(string serverUrl, WorkstationInfoDTO workstationInfoDto)
        {
            // Adding the slash keeps the host and the path apart, so a base of host plus the path
            // becomes host/api/identity/registerworkstation instead of running the two together.
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            var requestUrl = serverUrl + REGISTER_REQUEST;
            HttpContent stringContent = new StringContent(JsonSerializer.Serialize(workstationInfoDto), Encoding.UTF8, "application/json");

            using var client = new HttpClient();
            using HttpResponseMessage response = await client.PostAsync(requestUrl, stringContent);
            
            // For a 400, a HesResponse body with a code other than Ok raises HesException, and a
            // body that is not valid JSON becomes HesAuthorizationApiUnavailable. A 400 whose body
            // parses with code Ok falls through to EnsureSuccessStatusCode, which still throws.
            if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.BadRequest)
            {
                string body = await response.Content.ReadAsStringAsync();
                try
                {
                    DeserializeAndThrowException(body);
                }
                catch (JsonException)
                {
                    throw new ValvavanException(ValvavanErrorCode.HesAuthorizationApiUnavailable);
                }
            }

            response.EnsureSuccessStatusCode();
        }

        public async Task<string> GetChallengeRequest(string serverUrl)
        {
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            var requestUrl = serverUrl + CHALLENGE_REQUEST;

            using var client = new HttpClient();
            using HttpResponseMessage response = await client.GetAsync(requestUrl);
            
            if (response.IsSuccessStatusCode)
            {
                // The raw body text is returned as the challenge, without any JSON parsing.
                return await response.Content.ReadAsStringAsync();
            }

            throw new ValvavanException(new Exception(response.StatusCode.ToString()));
        }

        public async Task<string> GetTokenRequest(string serverUrl, TokenCredentialsDTO tokenCredentialsDTO)
        {
            StringUtils.EnsureTrailingChar(ref serverUrl, "/");
            var requestUrl = serverUrl + TOKEN_REQUEST;
            HttpContent stringContent = new StringContent(JsonSerializer.Serialize(tokenCredentialsDTO), Encoding.UTF8, "application/json");

            using var client = new HttpClient();
            using HttpResponseMessage response = await client.PostAsync(requestUrl, stringContent);
            // The body is read before the status check, so it can be returned on success and also
            // quoted in the final error.
            string responseText = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                return responseText;
            }
            else if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                try
                {
                    // A JSON parse failure is ignored here, so any non-success without a coded HES
                    // error ends in the generic HesException below, which carries the status and
                    // the body.
                    DeserializeAndThrowException(responseText);
                }
                catch (JsonException) { }
            }

            throw new HesException(ValvavanErrorCode.ThirdPartyException,
                $"{response.StatusCode}: {responseText}");
        }

        void DeserializeAndThrowException(string serializedHesResponse)
        {
            // Web defaults match property names without regard to case, so camelCase keys bind to
            // Code and Message.
            var hesResponse = JsonSerializer.Deserialize<HesResponse>(serializedHesResponse, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            // When the code is Ok this returns without throwing, and the caller decides what to
            // throw.
            if (hesResponse.Code != ValvavanErrorCode.Ok)
                throw new HesException(hesResponse.Code, hesResponse.Message);
        }
    }
}
