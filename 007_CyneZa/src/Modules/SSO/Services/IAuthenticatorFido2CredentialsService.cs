/*
 * Declares async storage and lifecycle operations for authenticator FIDO2 credentials: saving with
 * or without an account id, counter and last-logon updates, filtered queries, deletion variants,
 * migration to a database, V4 server rollback handling, and activity and reachability checks.
 */
using System.Threading;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.SSO.Services
{
    public interface IAuthenticatorFido2CredentialsService
    {
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential);
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential, string accountId);
        Task<bool> SaveCounter(AuthenticatorFido2Credential authenticatorFido2Credential);
        Task UpdateLastLogonDateTime(string id);
        /// <summary>
        /// The filter defaults to null and is a plain delegate, not an expression, so it runs per
        /// credential.
        /// </summary>
        Task<List<AuthenticatorFido2Credential>> GetFido2Credentials(Func<AuthenticatorFido2Credential, bool>? filter = null);
        Task<AuthenticatorFido2Credential?> GetFido2Credential(string id);
        Task Delete(string id);
        Task DeleteWithCleanupAsync(string id, string? serverNameOrAddress);
        Task HandleV4ServerRollbackAsync(string v3AccountId, string serverUrl);
        Task DeleteAll();
        Task<int> MigrateToDatabaseAsync();
        Task<bool> IsFido2AccountActiveAsync(string accountId);

        Task<bool> IsServerReachableForV4AccountAsync(string fido2CredentialId, CancellationToken cancellationToken = default);
    }
}
