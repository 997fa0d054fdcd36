using CyneZa.Modules.SSO.Models;
using CyneZa.Utils;
using Microsoft.Extensions.Logging;
using Valvavan.SDK.Communication.HES.DTO;

namespace CyneZa.Communication.Authorization
{
    /// <summary>
    /// Gets the HES hub token of a legacy SSO account: the server's challenge, signed with the
    /// account's RSA key, is exchanged for a token, which is kept until it is revoked.
    /// </summary>
    internal class HesAuthTokenProvider : IHesAuthTokenProvider
    {
        private readonly IWebApiClient _webApiClient;
        private readonly RSAKeysHelper _rsaKeysHelper;
        private readonly ILogger<HesAuthTokenProvider> _logger;

        private string _serverAddress;
        private ValvavanSSOAccountModel _ssoAccount;
        private string _token;

        public HesAuthTokenProvider(IWebApiClient webApiClient, RSAKeysHelper rsaKeysHelper, ILogger<HesAuthTokenProvider> logger)
        {
            _webApiClient = webApiClient;
            _rsaKeysHelper = rsaKeysHelper;
            _logger = logger;
        }

        public void Initialize(string serverAddress, ValvavanSSOAccountModel ssoAccountModel)
        {
            _serverAddress = serverAddress;
            _ssoAccount = ssoAccountModel;
            _token = null;
        }

        public async Task<string> GetToken()
        {
            if (!string.IsNullOrEmpty(_token))
                return _token;

            _logger.LogInformation("Getting HES token for SSO account {AccountId}", _ssoAccount.Id);
            var challenge = await _webApiClient.GetChallengeRequest(_serverAddress);
            // Signed with the key pair made at registration, named "ValvavanAuthKey_" and the account id.
            var signature = _rsaKeysHelper.SignData("ValvavanAuthKey_" + _ssoAccount.Id, Convert.FromBase64String(challenge));
            _token = await _webApiClient.GetTokenRequest(_serverAddress, new TokenCredentialsDTO
            {
                RecipientId = _ssoAccount.SwVaultId,
                TokenChallenge = challenge,
                Signature = Convert.ToBase64String(signature)
            });
            return _token;
        }

        public void Revoke()
        {
            _token = null;
        }
    }
}
