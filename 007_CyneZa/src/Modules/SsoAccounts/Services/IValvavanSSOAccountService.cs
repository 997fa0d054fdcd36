/*
 * Declares create, read, delete, logon-time update and migration operations for
 * ValvavanSSOAccountModel records keyed by a string id.
 */
using CyneZa.Modules.SsoAccounts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyneZa.Modules.SsoAccounts.Services
{
    public interface IValvavanSSOAccountService
    {
        Task<IEnumerable<ValvavanSSOAccountModel>> GetAll();
        Task<ValvavanSSOAccountModel> GetById(string id);
        Task Create(ValvavanSSOAccountParameters valvavanSSOAccountParameters);
        /// <summary>
        /// The caller supplies the logon timestamp, unlike the FIDO2 credential service's version,
        /// which takes only an id.
        /// </summary>
        Task UpdateLastLogonDateTime(string id, DateTime lastLogonDateTime);
        /// <summary>
        /// Unlike DeleteAll, this returns a bool result.
        /// </summary>
        Task<bool> Delete(string id);
        Task DeleteAll();
        Task<int> MigrateToDatabaseAsync();
    }
}
