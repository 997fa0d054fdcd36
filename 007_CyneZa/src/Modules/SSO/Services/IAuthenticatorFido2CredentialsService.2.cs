/*
 * Declares storage, lookup and removal of authenticator FIDO2 credentials, plus account status
 * checks and server reachability checks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.SSO.Services
{
    public interface IAuthenticatorFido2CredentialsService
    {
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential);
        /// <summary>
        /// Overload of Save that also takes an account id.
        /// </summary>
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential, string accountId);
        Task UpdateLastLogonDateTime(string id);
        /// <summary>
        /// The filter is optional and defaults to null.
        /// </summary>
        Task<List<AuthenticatorFido2Credential>> GetFido2Credentials(Func<AuthenticatorFido2Credential, bool> filter = null);
        Task<AuthenticatorFido2Credential> GetFido2Credential(string id);
        Task Delete(string id);
        /// <summary>
        /// Unlike Delete, also takes a server name or address.
        /// </summary>
        Task DeleteWithCleanupAsync(string id, string serverNameOrAddress);
        Task HandleV4ServerRollbackAsync(string v3AccountId, string serverUrl);
        Task DeleteAll();
        /// <summary>
        /// Returns an int count.
        /// </summary>
        Task<int> MigrateToDatabaseAsync();
        Task<bool> IsFido2AccountActiveAsync(string accountId);
        /// <summary>
        /// Reachability is looked up by FIDO2 credential id and the check can be cancelled.
        /// </summary>
        Task<bool> IsServerReachableForV4AccountAsync(string fido2CredentialId, CancellationToken cancellationToken = default);
    }
}
