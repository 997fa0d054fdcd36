using CyneZa.Modules.SSO.Models;

namespace CyneZa.Modules.SSO.Services
{
    public interface IValvavanSSOAccountService
    {
        Task<IEnumerable<ValvavanSSOAccountModel>> GetAll();
        Task<IEnumerable<ValvavanSSOAccountModel>> GetAllIncludingMigrated();
        Task<ValvavanSSOAccountModel> GetById(string id);
        Task<ValvavanSSOAccountModel> GetByIdOrNull(string id);
        Task Create(ValvavanSSOAccountParameters valvavanSSOAccountParameters);
        Task UpdateLastLogonDateTime(string id, DateTime lastLogonDateTime);
        /// <summary>Marks the account as migrated to v4.</summary>
        Task MarkAsMigratedToV4Async(string id);
        /// <summary>Resets the v4 migration marker for an account.</summary>
        Task ResetV4MigrationAsync(string id);
        Task<bool> Delete(string id);
        Task DeleteAll();
        /// <summary>
        /// Copies legacy account data into the database.
        /// </summary>
        Task<int> MigrateToDatabaseAsync();
    }
}
