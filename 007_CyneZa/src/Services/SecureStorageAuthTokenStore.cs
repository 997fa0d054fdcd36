using CyneZa.Auth;
using CyneZa.Communication.Authorization;
using CyneZa.Utils;

namespace CyneZa.Services
{
    /// <summary>
    /// Keeps each credential's auth token in SecureStorage, under the key CloudServerAuthTokenHelper
    /// uses, so removing a credential's token there removes it here too.
    /// </summary>
    public sealed class SecureStorageAuthTokenStore : IAuthTokenStore
    {
        public async Task<AuthToken?> LoadAsync(string credentialId)
        {
            try
            {
                var rawData = await CloudServerAuthTokenHelper.GetTokenAsync(credentialId);
                return string.IsNullOrEmpty(rawData) ? null : AuthTokenJwt.Parse(rawData);
            }
            catch (Exception)
            {
                // A token that cannot be read counts as none, so the registry fetches a new one.
                return null;
            }
        }

        public Task SaveAsync(string credentialId, AuthToken token)
            => CloudServerAuthTokenHelper.AddTokenAsync(credentialId, token.RawData);

        public void Remove(string credentialId) => CloudServerAuthTokenHelper.RemoveToken(credentialId);
    }
}
