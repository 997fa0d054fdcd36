/*
 * Keeps legacy Valvavan SSO accounts as rows in an EF Core database, opening and disposing a fresh
 * context from the factory in every method so no tracked entities are shared between calls. GetAll
 * hides accounts flagged as migrated to v4, while GetAllIncludingMigrated and the lookups by id
 * still see them. A missing id makes GetById and the update methods throw, GetByIdOrNull return
 * null and Delete return false. Deleting also drops the account's HES connection, and DeleteAll
 * removes RSA keys too. MigrateToDatabaseAsync copies accounts from an older file store into the
 * database, skipping ids already present, then empties the file.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services
{
    internal class ValvavanSSOAccountService : IValvavanSSOAccountService
    {
        private readonly IHesConnectionsManager _hesConnectionsManager;
        /// <summary>
        /// Used only by DeleteAll, to delete the key pair named after each account id.
        /// </summary>
        private readonly RSAKeysHelper _rsaKeysHelper;
        /// <summary>
        /// Older file-based account store, read and then emptied only by MigrateToDatabaseAsync.
        /// </summary>
        private readonly IFileManager<CyneZa.DAL.Entities.ValvavanSSOAccount> _fileManager;
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly ILogger<ValvavanSSOAccountService> _logger;

        public ValvavanSSOAccountService(
            IHesConnectionsManager hesConnectionsManager,
            RSAKeysHelper rsaKeysHelper,
            IFileManager<CyneZa.DAL.Entities.ValvavanSSOAccount> fileManager,
            IDbContextFactory<ApplicationContext> dbContextFactory,
            ILogger<ValvavanSSOAccountService> log)
        {
            _hesConnectionsManager = hesConnectionsManager;
            _rsaKeysHelper = rsaKeysHelper;
            _fileManager = fileManager;
            _dbContextFactory = dbContextFactory;
            _logger = log;
        }

        public async Task Create(ValvavanSSOAccountParameters valvavanSSOAccountParameters)
        {
            // CreatedDateTime is taken in UTC, and LastLogonDateTime starts at DateTime.MinValue,
            // the same value SSOAccountsService substitutes for a FIDO2 credential with no logon.
            var entry = new Infrastructure.Entities.ValvavanSSOAccount()
            {
                Id = valvavanSSOAccountParameters.Id,
                UserId = valvavanSSOAccountParameters.UserId,
                UserName = valvavanSSOAccountParameters.UserName,
                ServerUrl = valvavanSSOAccountParameters.ServerUrl,
                SwVaultId = valvavanSSOAccountParameters.SwVaultId,
                CreatedDateTime = DateTime.UtcNow,
                LastLogonDateTime = DateTime.MinValue
            };

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            await dbContext.ValvavanSSOAccounts.AddAsync(entry);
            await dbContext.SaveChangesAsync();
            
            _logger.LogInformation($"Created ValvavanSSOAccount: {entry.UserName} (ID: {entry.Id})");
        }

        public async Task<IEnumerable<ValvavanSSOAccountModel>> GetAll()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Accounts migrated to v4 are left out; GetAllIncludingMigrated returns them too.
            var dbAccounts = await dbContext.ValvavanSSOAccounts.Where(a => !a.IsMigratedToV4).ToListAsync();
            
            // ToListAsync has already loaded the rows, so the lazy Select only wraps entities in
            // memory and does not need the disposed context.
            return dbAccounts.Select(dbAccount => new ValvavanSSOAccountModel(dbAccount));
        }

        public async Task<IEnumerable<ValvavanSSOAccountModel>> GetAllIncludingMigrated()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var dbAccounts = await dbContext.ValvavanSSOAccounts.ToListAsync();

            return dbAccounts.Select(dbAccount => new ValvavanSSOAccountModel(dbAccount));
        }

        public async Task<ValvavanSSOAccountModel> GetById(string id)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // FindAsync looks up by primary key and, unlike GetAll, does not skip accounts
            // migrated to v4.
            var dbAccount = await dbContext.ValvavanSSOAccounts.FindAsync(id);
            
            if (dbAccount is null)
            {
                throw new Exception($"ValvavanSSOAccount with id '{id}' not found");
            }

            return new ValvavanSSOAccountModel(dbAccount);
        }

        public async Task<ValvavanSSOAccountModel> GetByIdOrNull(string id)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var dbAccount = await dbContext.ValvavanSSOAccounts.FindAsync(id);

            // SSOAccountsService relies on this null result to tell a legacy account id from a
            // FIDO2 credential id.
            return dbAccount is null ? null : new ValvavanSSOAccountModel(dbAccount);
        }

        public async Task UpdateLastLogonDateTime(string id, DateTime lastLogonDateTime)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var dbAccount = await dbContext.ValvavanSSOAccounts.FindAsync(id);
            
            if (dbAccount is null)
            {
                throw new Exception($"ValvavanSSOAccount with id '{id}' not found");
            }

            // The entity returned by FindAsync is tracked, so assigning the property is enough for
            // SaveChangesAsync to write it.
            dbAccount.LastLogonDateTime = lastLogonDateTime;
            await dbContext.SaveChangesAsync();
            
            _logger.LogInformation($"Updated LastLogonDateTime for ValvavanSSOAccount ID: {id}");
        }

        /// <summary>
        /// Stamps the migration time in UTC; ResetV4MigrationAsync clears both the flag and the
        /// date, which makes the account visible to GetAll again.
        /// </summary>
        public async Task MarkAsMigratedToV4Async(string id)
        {
            await SetV4MigrationAsync(id, true, DateTime.UtcNow);
        }

        public async Task ResetV4MigrationAsync(string id)
        {
            await SetV4MigrationAsync(id, false, null);
        }

        /// <summary>
        /// Shared by both migration-flag methods; throws for an unknown id rather than returning
        /// false as Delete does.
        /// </summary>
        async Task SetV4MigrationAsync(string id, bool isMigrated, DateTime? migrationDate)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var dbAccount = await dbContext.ValvavanSSOAccounts.FindAsync(id);

            if (dbAccount is null)
            {
                throw new Exception($"ValvavanSSOAccount with id '{id}' not found");
            }

            dbAccount.IsMigratedToV4 = isMigrated;
            dbAccount.V4MigrationDate = migrationDate;
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Set IsMigratedToV4 = {isMigrated} for ValvavanSSOAccount ID: {id}");
        }

        public async Task<bool> Delete(string id)
        {
            // Any exception, from the save or from removing the connection, is logged and turned
            // into false, so a false result does not say whether the account was missing or the
            // call failed.
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var account = await dbContext.ValvavanSSOAccounts.FindAsync(id);
                
                if (account is null)
                {
                    _logger.LogWarning($"ValvavanSSOAccount with id '{id}' not found for deletion");
                    return false;
                }

                // The row is removed and saved before the HES connection is dropped, so if
                // RemoveConnection throws, the row is already gone even though the method returns
                // false.
                dbContext.ValvavanSSOAccounts.Remove(account);
                await dbContext.SaveChangesAsync();

                // The removed entity object is still in memory, so its ServerUrl can be read after
                // the save.
                await _hesConnectionsManager.RemoveConnection(account.ServerUrl, id);
                
                _logger.LogInformation($"Deleted ValvavanSSOAccount: {account.UserName} (ID: {id})");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting ValvavanSSOAccount with id '{id}'");
                return false;
            }
        }

        public async Task DeleteAll()
        {
            // Keys are deleted only for accounts returned by GetAll, which leaves out accounts
            // migrated to v4, while the rows removed below include every account.
            var valvavanSSOAccountModels = await GetAll();
            
            // Delete RSA keys for all accounts
            foreach (var valvavanSSOAccountModel in valvavanSSOAccountModels)
            {
                // For example, an account with id abc has key id ValvavanAuthKey_abc.
                string keyId = "ValvavanAuthKey_" + valvavanSSOAccountModel.Id;
                _rsaKeysHelper.DeleteKeys(keyId);
            }

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Loads every row, migrated or not, because RemoveRange works on tracked entities.
            var entities = await dbContext.ValvavanSSOAccounts.ToListAsync();
            
            dbContext.ValvavanSSOAccounts.RemoveRange(entities);
            await dbContext.SaveChangesAsync();

            // Connections are dropped only after the save succeeds; if the save throws, they
            // remain.
            await _hesConnectionsManager.RemoveAllConnections();
            
            _logger.LogInformation("Successfully deleted all Valvavan SSO accounts from database");
        }

        /// <summary>
        /// Returns how many accounts were added; returns 0 without clearing the file when the file
        /// store is null or empty.
        /// </summary>
        public async Task<int> MigrateToDatabaseAsync()
        {
            try
            {
                var fileAccounts = await _fileManager.GetAllAsync();
                
                if (fileAccounts == null || fileAccounts.Count == 0)
                {
                    return 0;
                }

                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                
                // Check if any accounts already exist in database
                var existingAccountIds = await dbContext.ValvavanSSOAccounts.Select(a => a.Id).ToListAsync();
                
                // existingAccountIds is not updated inside the loop, so it only guards against ids
                // already in the database, not against repeats within the file.
                int migratedCount = 0;
                
                // For example, if the file holds ids A, B and C and the database already has B,
                // then A and C are added and 2 is returned.
                foreach (var fileAccount in fileAccounts)
                {
                    if (!existingAccountIds.Contains(fileAccount.Id))
                    {
                        var dbAccount = new Infrastructure.Entities.ValvavanSSOAccount
                        {
                            Id = fileAccount.Id,
                            UserId = fileAccount.UserId,
                            UserName = fileAccount.UserName,
                            ServerUrl = fileAccount.ServerUrl,
                            SwVaultId = fileAccount.SwVaultId,
                            CreatedDateTime = fileAccount.CreatedDateTime,
                            LastLogonDateTime = fileAccount.LastLogonDateTime,
                        };
                        
                        await dbContext.ValvavanSSOAccounts.AddAsync(dbAccount);
                        migratedCount++;
                    }
                }
                
                // All new rows are saved in one call, and an exception here skips RemoveAll, so
                // the file keeps its accounts for another attempt.
                await dbContext.SaveChangesAsync();
                
                // Clear the file after successful migration
                _fileManager.RemoveAll();
                
                _logger.LogInformation($"Successfully migrated {migratedCount} ValvavanSSOAccount records from file to database");
                return migratedCount;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during ValvavanSSOAccount migration from file to database");
                // Unlike Delete, failures are rethrown after logging, so callers see the
                // exception.
                throw;
            }
        }
    }
}
