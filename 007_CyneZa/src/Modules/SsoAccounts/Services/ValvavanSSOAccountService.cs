/*
 * Stores Valvavan SSO account records in the application database and reads them back as
 * ValvavanSSOAccountModel. Every method opens its own short-lived context from the factory and
 * disposes it when the method ends. Database rows use the Infrastructure entity type, while
 * callers receive models built from the DAL entity type, so each read copies field by field.
 * Delete and DeleteAll also drop HES connections after the database commit, and DeleteAll also
 * deletes the RSA key containers. MigrateToDatabaseAsync copies records from the file store into
 * the database and then empties the file store.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Modules;
using CyneZa.Modules.SsoAccounts.Models;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.SsoAccounts.Services
{
    internal class ValvavanSSOAccountService : IValvavanSSOAccountService
    {
        private readonly IHesConnectionsManager _hesConnectionsManager;
        /// <summary>
        /// Only DeleteAll uses this, to remove the per-account key containers.
        /// </summary>
        private readonly RSAKeysHelper _rsaKeysHelper;
        /// <summary>
        /// Only MigrateToDatabaseAsync reads this file store.
        /// </summary>
        private readonly IFileManager<DAL.Entities.ValvavanSSOAccount> _fileManager;
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly ILogger<ValvavanSSOAccountService> _logger;

        public ValvavanSSOAccountService(IHesConnectionsManager hesConnectionsManager,
                                     RSAKeysHelper rsaKeysHelper,
                                     IFileManager<DAL.Entities.ValvavanSSOAccount> fileManager,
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
            // CreatedDateTime is stamped in UTC. LastLogonDateTime starts at DateTime.MinValue,
            // which stands for "never logged on" until UpdateLastLogonDateTime replaces it.
            var entry = new Infrastructure.Entities.ValvavanSSOAccount
            {
                Id = valvavanSSOAccountParameters.Id,
                UserId = valvavanSSOAccountParameters.UserId,
                UserName = valvavanSSOAccountParameters.UserName,
                ServerUrl = valvavanSSOAccountParameters.ServerUrl,
                SwVaultId = valvavanSSOAccountParameters.SwVaultId,
                CreatedDateTime = DateTime.UtcNow,
                LastLogonDateTime = DateTime.MinValue
            };

            // A fresh context per call means no tracked entities carry over between methods or
            // overlapping calls.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            await dbContext.ValvavanSSOAccounts.AddAsync(entry);
            await dbContext.SaveChangesAsync();
            
            _logger.LogInformation($"Created ValvavanSSOAccount: {entry.UserName} (ID: {entry.Id})");
        }

        public async Task<IEnumerable<ValvavanSSOAccountModel>> GetAll()
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // All rows are loaded into memory before the context is disposed. The Select below is
            // deferred, so it maps from that in-memory list each time the result is enumerated,
            // and each enumeration creates new model objects.
            var dbAccounts = await dbContext.ValvavanSSOAccounts.ToListAsync();
            
            return dbAccounts.Select(dbAccount => new ValvavanSSOAccountModel(new DAL.Entities.ValvavanSSOAccount
            {
                Id = dbAccount.Id,
                UserId = dbAccount.UserId,
                UserName = dbAccount.UserName,
                ServerUrl = dbAccount.ServerUrl,
                SwVaultId = dbAccount.SwVaultId,
                CreatedDateTime = dbAccount.CreatedDateTime,
                LastLogonDateTime = dbAccount.LastLogonDateTime
            }));
        }

        public async Task<ValvavanSSOAccountModel> GetById(string id)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // FindAsync looks up by primary key. Because the context is new, nothing is tracked
            // yet, so it always queries the database.
            var dbAccount = await dbContext.ValvavanSSOAccounts.FindAsync(id);

            // A missing id throws here, whereas Delete returns false for the same case.
            if (dbAccount == null)
                throw new Exception($"ValvavanSSOAccount with id '{id}' not found");

            return new ValvavanSSOAccountModel(new DAL.Entities.ValvavanSSOAccount
            {
                Id = dbAccount.Id,
                UserId = dbAccount.UserId,
                UserName = dbAccount.UserName,
                ServerUrl = dbAccount.ServerUrl,
                SwVaultId = dbAccount.SwVaultId,
                CreatedDateTime = dbAccount.CreatedDateTime,
                LastLogonDateTime = dbAccount.LastLogonDateTime
            });
        }

        public async Task UpdateLastLogonDateTime(string id, DateTime lastLogonDateTime)
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var account = await dbContext.ValvavanSSOAccounts.FindAsync(id);
            
            if (account == null)
                throw new Exception($"ValvavanSSOAccount with id '{id}' not found");

            // The tracked entity is changed in place, so SaveChangesAsync writes an update for
            // that row.
            account.LastLogonDateTime = lastLogonDateTime;
            await dbContext.SaveChangesAsync();
            
            _logger.LogInformation($"Updated LastLogonDateTime for ValvavanSSOAccount ID: {id}");
        }

        public async Task<bool> Delete(string id)
        {
            // Every failure, including one from RemoveConnection, is logged and turned into false.
            // A caller cannot tell a missing id apart from an error.
            try
            {
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                var account = await dbContext.ValvavanSSOAccounts.FindAsync(id);
                
                if (account == null)
                {
                    _logger.LogWarning($"ValvavanSSOAccount with id '{id}' not found for deletion");
                    return false;
                }

                // The row is committed as deleted before the connection is removed. If
                // RemoveConnection then throws, the row stays deleted but the method returns
                // false.
                dbContext.ValvavanSSOAccounts.Remove(account);
                await dbContext.SaveChangesAsync();
                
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
            // GetAll is used here only for the ids. For example, id "42" gives the container name
            // "Valvavan_42".
            var accounts = await GetAll();

            foreach (var account in accounts)
            {
                string rsaKeysContainerName = $"Valvavan_{account.Id}";
                _rsaKeysHelper.DeleteKeys(rsaKeysContainerName);
            }

            // A second context reloads the rows, so they can be tracked and removed in one
            // SaveChangesAsync.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var dbAccounts = await dbContext.ValvavanSSOAccounts.ToListAsync();
            dbContext.ValvavanSSOAccounts.RemoveRange(dbAccounts);
            await dbContext.SaveChangesAsync();
            
            // All HES connections are removed only after the database delete has been committed.
            await _hesConnectionsManager.RemoveAllConnections();
            _logger.LogInformation("Successfully deleted all Valvavan SSO accounts from database");
        }

        // Метод для миграции данных из файлового хранилища в базу данных
        public async Task<int> MigrateToDatabaseAsync()
        {
            try
            {
                var fileAccounts = await _fileManager.GetAllAsync();
                // When the file store is null or empty, the method returns 0 and leaves the file
                // store untouched.
                if (fileAccounts == null || fileAccounts.Count == 0)
                    return 0;

                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
                
                // Проверяем какие аккаунты уже есть в базе
                var existingAccountIds = await dbContext.ValvavanSSOAccounts
                    .Select(a => a.Id)
                    .ToListAsync();

                int migratedCount = 0;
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
                            LastLogonDateTime = fileAccount.LastLogonDateTime
                        };

                        await dbContext.ValvavanSSOAccounts.AddAsync(dbAccount);
                        // Only the records that were inserted are counted. For example, 5 file
                        // records of which 2 ids are already in the database gives 3.
                        migratedCount++;
                    }
                }

                // One SaveChangesAsync commits all the inserts together. Records skipped because
                // their id already existed are still cleared from the file store afterwards.
                await dbContext.SaveChangesAsync();
                
                // Удаляем старые файлы после успешной миграции
                _fileManager.RemoveAll();
                
                _logger.LogInformation($"Successfully migrated {migratedCount} ValvavanSSOAccount records from file to database");
                return migratedCount;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown with its stack intact. The file store
                // is not cleared if saving failed.
                _logger.LogError(ex, "Error during ValvavanSSOAccount migration from file to database");
                throw;
            }
        }
    }
}
