/*
 * Declares the storage contract for FIDO2 authenticator credentials. It covers saving a credential
 * with or without an account id, looking credentials up by id or by predicate, deleting them,
 * migrating them and checking whether an account is active.
 */
using CyneZa.Infrastructure.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts.Services
{
    public interface IAuthenticatorFido2CredentialsService
    {
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential);
        Task Save(AuthenticatorFido2Credential authenticatorFido2Credential, string accountId);
        Task UpdateLastLogonDateTime(string id);
        /// <summary>
        /// The filter is a plain delegate and defaults to null, so callers may omit it.
        /// </summary>
        Task<List<AuthenticatorFido2Credential>> GetFido2Credentials(Func<AuthenticatorFido2Credential, bool> filter = null);
        Task<AuthenticatorFido2Credential> GetFido2Credential(string id);
        Task Delete(string id);
        /// <summary>
        /// Unlike Delete, this takes a server name or address along with the id.
        /// </summary>
        Task DeleteWithCleanupAsync(string id, string serverNameOrAddress);
        Task DeleteAll();
        Task<int> MigrateToDatabaseAsync();

        Task<bool> IsFido2AccountActiveAsync(string accountId);
    }
}
