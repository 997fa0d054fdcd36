/*
 * Supplies JWTs for the FIDO2 credential and server set by Initialize, which must run before
 * GetToken. GetToken asks AuthTokenRegistry for a token keyed by credential id and hands it
 * SignInAsync as the way to get a new one. SignInAsync fetches assertion options, builds a signed
 * assertion through the coordinator, then trades it for a JWT. The last token handed out is kept
 * so Revoke can default to it and claim readers can decode it.
 */
using CyneZa.Auth;
using CyneZa.Communication.DTO;
using CyneZa.Modules.SSO.Services;
using Microsoft.Extensions.Logging;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneZa.Communication.Authorization
{
    internal class AuthTokenProvider : IAuthTokenProvider
    {
        const string ROLE_CLAIM = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
        private readonly AuthTokenRegistry _registry;
        private readonly IFido2SignInRequestCoordinator _signInRequestCoordinator;
        private readonly IWebApiClient _webApiClient;
        private readonly ILogger<AuthTokenProvider> _logger;

        private string _serverAddress;
        private string _fido2CredentialsId;
        /// <summary>
        /// Set only by GetToken and cleared by Initialize, so claim reads return null until a token
        /// has been fetched after the latest Initialize.
        /// </summary>
        private AuthToken? _lastToken;
        /// <summary>
        /// Decoded copy of _lastToken, reused only while its raw data still matches, so a stale
        /// value left by Initialize is replaced on the next read.
        /// </summary>
        private JwtSecurityToken? _lastJwt;

        public AuthTokenProvider(AuthTokenRegistry registry,
            IFido2SignInRequestCoordinator signInRequestCoordinator,
            IWebApiClient webApiClient,
            ILogger<AuthTokenProvider> logger)
        {
            _registry = registry;
            _signInRequestCoordinator = signInRequestCoordinator;
            _webApiClient = webApiClient;
            _logger = logger;
        }

        public void Initialize(string serverAddress, string authCredentialsId)
        {
            _serverAddress = serverAddress;
            _fido2CredentialsId = authCredentialsId;
            _lastToken = null;
        }

        public async Task<string> GetToken()
        {
            // Snapshots both fields so the sign-in delegate and the later check use the values in
            // force when this call began, even if Initialize runs during the await.
            var serverAddress = _serverAddress;
            var credentialId = _fido2CredentialsId;
            _logger.LogInformation("Getting JWT Token for credential {CredentialId}", credentialId);
            var tokenResult = await _registry.GetTokenAsync(
                credentialId,
                cancellation => SignInAsync(serverAddress, credentialId, cancellation));
            // Stores the token only if Initialize has not switched the server or credential
            // meanwhile; otherwise a token for the old account would become _lastToken.
            if (credentialId == _fido2CredentialsId && serverAddress == _serverAddress)
            {
                _lastToken = tokenResult;
            }
            
            return tokenResult.RawData;
        }

        public void Revoke(string? rejectedToken = null)
        {
            if (string.IsNullOrEmpty(_fido2CredentialsId))
            {
                return;
            }

            // With no explicit token, this falls back to the one this provider last handed out.
            if (rejectedToken is null)
            {
                rejectedToken = _lastToken?.RawData;
            }

            if (rejectedToken is null)
            {
                _logger.LogInformation("No JWT Token to revoke for credential {CredentialId}", _fido2CredentialsId);
                return;
            }

            _logger.LogInformation("Revoking JWT Token for credential {CredentialId}", _fido2CredentialsId);
            _registry.Revoke(_fido2CredentialsId, rejectedToken);
        }

        public async Task<string?> GetRoleFromToken()
        {
            await GetToken();
            
            return ReadClaim(ROLE_CLAIM);
        }

        public bool IsConsoleAdmin()
        {
            // Reads the cached token without fetching one, so it returns false until GetToken has
            // succeeded; the comparison is exact and case-sensitive.
            return ReadClaim("is_console_admin") == "true";
        }

        private string? ReadClaim(string type)
        {
            var token = _lastToken;
            if (token is null)
            {
                return null;
            }

            var jwt = _lastJwt;
            // Decodes again only when no JWT is cached or the cached one belongs to a different
            // raw token.
            if (jwt?.RawData != token.RawData)
            {
                _lastJwt = jwt = AuthTokenJwt.Read(token.RawData);
            }

            return jwt.Claims
                .FirstOrDefault(c => c.Type == type)?
                .Value;
        }

        private async Task<AuthToken> SignInAsync(string serverAddress, string credentialId, CancellationToken cancellation)
        {
            try
            {
                _logger.LogInformation("Updating authorization for credential {CredentialId}", credentialId);
                // These steps must run in this order because the options carry the RequestId and
                // the challenge that the assertion and the JWT request both depend on.
                var jwtOptions = await _webApiClient.GetJwtOptionsRequest(serverAddress, cancellation);
                var request = await _signInRequestCoordinator.BuildSignInRequestAndPersistCounterAsync(
                    credentialId,
                    jwtOptions.Options,
                    serverAddress,
                    cancellation);
                _logger.LogInformation("Started refreshing of JWT Token for credential {CredentialId}", credentialId);
                var jwt = await _webApiClient.GetJwtRequest(serverAddress, jwtOptions.RequestId, request, cancellation);
                var tokenObj = AuthTokenJwt.Parse(jwt);
                _logger.LogInformation("Finished refreshing of JWT Token for credential {CredentialId}", credentialId);

                return tokenObj;
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                _logger.LogInformation("Updating authorization for credential {CredentialId} stopped by a wipe or an account change", credentialId);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while updating authorization for credential {CredentialId}", credentialId);
                throw;
            }
        }
    }
}
