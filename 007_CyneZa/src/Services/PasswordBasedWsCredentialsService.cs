/*
 * Stores and manages password-based workstation credentials. Every public method opens its own
 * short-lived EF Core context from the factory and saves once at the end. Passwords are encrypted
 * with CryptoHelper before they are written. Only GetCredentialsByIdAsync and GetPassword decrypt
 * them, and the list query never reads them. Links between workstations and credentials are kept
 * as id lists on WorkstationAccount rows, so creating, moving and deleting a credential also edits
 * those lists within the same save. Logins are stored in the prefixed form built by FormatLogin,
 * and create and edit check for duplicates before writing anything.
 */
using CyneZa.Accounts;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using CyneZa.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services
{
    public class PasswordBasedWsCredentialsService : IPasswordBasedWsCredentialsService
    {
        /// <summary>
        /// A factory is used instead of one shared context, so no tracked entities survive from one
        /// call to the next; each method disposes its context when it returns.
        /// </summary>
        readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        readonly ILogger<PasswordBasedWsCredentialsService> _logger;

        public PasswordBasedWsCredentialsService(
            IDbContextFactory<ApplicationContext> dbContextFactory,
            ILogger<PasswordBasedWsCredentialsService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _logger = logger;
        }

        public async Task<bool> HasAccountsAsync()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Returns false when the table is empty; AsNoTracking fits because nothing is
            // modified.
            return await dbContext.PasswordBasedWsCredentials.AsNoTracking().AnyAsync();
        }

        public async Task<PasswordBasedWsCredentialsModel?> GetCredentialsByIdAsync(string credentialsId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(credentialsId);
            if (entity is null)
                return null;

            // An empty stored password is returned as an empty string with HasPassword false, and
            // CryptoHelper.Decrypt is never called on it.
            return new PasswordBasedWsCredentialsModel
            {
                Id = entity.Id,
                UserName = entity.Login,
                Domain = entity.Domain,
                Type = (AccountType)entity.Type,
                Password = string.IsNullOrEmpty(entity.Password) ? string.Empty : CryptoHelper.Decrypt(entity.Password),
                CreatedDateTime = entity.CreatedDateTime,
                LastModifiedPasswordDateTime = entity.LastModifiedPasswordDateTime,
                ServerUrl = entity.ServerUrl,
                IsCloudServer = entity.IsCloudServer,
                V3SSOAccountId = entity.V3SSOAccountId,
                V4SSOAccountId = entity.V4SSOAccountId,
                HasPassword = !string.IsNullOrEmpty(entity.Password),
                ServerAccountId = entity.ServerAccountId
            };
        }

        public async Task<List<PasswordBasedWsCredentialsModel>> GetAllAccountsAsync()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // The projection leaves out Password, so listed models never carry a secret.
            // HasPassword is computed from the stored value inside the query.
            return await dbContext.PasswordBasedWsCredentials.AsNoTracking().Select(c => new PasswordBasedWsCredentialsModel
            {
                Id = c.Id,
                UserName = c.Login,
                Domain = c.Domain,
                Type = (AccountType)c.Type,
                CreatedDateTime = c.CreatedDateTime,
                LastModifiedPasswordDateTime = c.LastModifiedPasswordDateTime,
                ServerUrl = c.ServerUrl,
                IsCloudServer = c.IsCloudServer,
                V3SSOAccountId = c.V3SSOAccountId,
                V4SSOAccountId = c.V4SSOAccountId,
                HasPassword = !string.IsNullOrEmpty(c.Password),
                ServerAccountId = c.ServerAccountId
            })
            .ToListAsync();
        }

        /// <summary>
        /// Returns the caller's own model instance with Id and both timestamps filled in. Throws
        /// AccountAlreadyExistsException when any existing match is judged blocking, and in that
        /// case nothing is written.
        /// </summary>
        public async Task<PasswordBasedWsCredentialsModel> CreateAccountAsync(PasswordBasedWsCredentialsModel credentials, string? workstationId = null, string? desktopName = null)
        {
            if (credentials is null)
                throw new ArgumentNullException(nameof(credentials));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // The formatted login is built first because the duplicate check compares it against
            // stored logins, which are kept in the same form.
            string login = FormatLogin(credentials.UserName, credentials.Domain, credentials.Type);

            WorkstationAccount? targetWorkstation = null;
            // This query is tracked, unlike the others, because the new id is later appended to
            // this row's list and saved in the same SaveChangesAsync.
            if (!string.IsNullOrEmpty(workstationId))
                targetWorkstation = await dbContext.WorkstationAccounts.FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
            // Empty when no workstation id was given or no row matched it, so OnTargetWorkstation
            // is then false for every match.
            List<string> targetIds = targetWorkstation?.PasswordBasedWsCredentialsIds ?? new List<string>();

            // Only credentials on the same ServerUrl are fetched. Identity matching is then done
            // in memory through PasswordBasedAccountIdentity.IsSame.
            var existing = await dbContext.PasswordBasedWsCredentials
                .AsNoTracking()
                .Where(c => c.ServerUrl == credentials.ServerUrl)
                .Select(c => new
                {
                    c.Id,
                    c.Type,
                    c.Domain,
                    c.Login,
                    c.ServerAccountId
                })
                .ToListAsync();

            // Each match is tagged for the conflict rule. ServerProvided means a non-empty
            // ServerAccountId, and Shared means a Domain or AzureAD type.
            var existingAccounts = existing
                .Where(c => PasswordBasedAccountIdentity.IsSame((AccountType)c.Type, c.Domain, c.Login,
                                                                credentials.Type, credentials.Domain, login))
                .Select(c => new AccountAddConflict.ExistingAccount(
                    Id: c.Id,
                    OnTargetWorkstation: targetIds.Contains(c.Id),
                    ServerProvided: !string.IsNullOrEmpty(c.ServerAccountId),
                    Shared: IsSharedType((AccountType)c.Type)))
                .ToList();

            bool targetWorkstationKnown = targetWorkstation is not null;
            HashSet<string>? boundIds = null;
            // Bindings from every workstation are loaded only when the target workstation exists
            // and some match is server-provided, not shared and not already on the target.
            // Otherwise boundIds stays null and the lookup below returns false for every id.
            if (targetWorkstationKnown && existingAccounts.Any(c => c.ServerProvided && !c.Shared && !c.OnTargetWorkstation))
            {
                var bindings = await dbContext.WorkstationAccounts.AsNoTracking()
                    .Select(w => w.PasswordBasedWsCredentialsIds)
                    .ToListAsync();
                boundIds = bindings.SelectMany(ids => ids).ToHashSet(StringComparer.OrdinalIgnoreCase);
            }

            // A single blocking match is enough to abort, before any entity is added.
            if (existingAccounts.Any(c => AccountAddConflict.Blocks(c, targetWorkstationKnown,
                    id => boundIds?.Contains(id) == true)))
                throw new AccountAlreadyExistsException();

            string newId = Guid.NewGuid().ToString();
            var now = DateTime.Now;
            // Domain is kept only for Domain accounts and is null for the other types. An empty
            // password is stored as an empty string, so later reads report HasPassword false.
            var entity = new PasswordBasedWsCredentials()
            {
                Id = newId,

                Login = login,
                ServerUrl = credentials.ServerUrl,
                CreatedDateTime = now,

                Password = string.IsNullOrEmpty(credentials.Password) ? string.Empty : CryptoHelper.Encrypt(credentials.Password),

                Domain = credentials.Type == AccountType.Domain ? credentials.Domain : null,
                Type = (int)credentials.Type,

                IsCloudServer = credentials.IsCloudServer,
                LastModifiedPasswordDateTime = now,
                V3SSOAccountId = credentials.V3SSOAccountId,
                V4SSOAccountId = credentials.V4SSOAccountId,
                ServerAccountId = credentials.ServerAccountId
            };

            await dbContext.PasswordBasedWsCredentials.AddAsync(entity);

            // There are three outcomes. A known workstation gets the id appended. An unknown
            // workstation id creates a new WorkstationAccount listing only this id. No workstation
            // id leaves the credential unbound.
            if (targetWorkstation is not null)
            {
                targetWorkstation.PasswordBasedWsCredentialsIds.Add(newId);
            }
            else if (!string.IsNullOrEmpty(workstationId))
            {
                await dbContext.WorkstationAccounts.AddAsync(new WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = workstationId,
                    DesktopName = desktopName,
                    CreatedDateTime = now,
                    PasswordBasedWsCredentialsIds = new List<string> { newId },
                    VscWsCredentialsIds = new List<string>(),
                });
            }

            // The credential and its workstation binding are saved together in one call.
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Created password-based account: {login} on workstation {workstationId}");

            // The caller's model is changed in place. Its Password is still the plaintext it
            // passed in.
            credentials.Id = newId;
            credentials.CreatedDateTime = now;
            credentials.LastModifiedPasswordDateTime = now;
            return credentials;
        }

        /// <summary>
        /// Domain and AzureAD accounts count as shared in the conflict check; Local and Microsoft
        /// accounts do not.
        /// </summary>
        static bool IsSharedType(AccountType type) => type == AccountType.Domain || type == AccountType.AzureAD;

        /// <summary>
        /// For example, user alice becomes ".\alice" as Local, "CORP\alice" as Domain with domain
        /// CORP, "@\alice" as Microsoft and "AzureAD\alice" as AzureAD. Any other type returns the
        /// bare username, and domain is used only for the Domain type.
        /// </summary>
        string FormatLogin(string username, string domain, AccountType type)
        {
            return type switch
            {
                AccountType.Local => $".\\{username}",
                AccountType.Domain => $"{domain}\\{username}",
                AccountType.Microsoft => $"@\\{username}",
                AccountType.AzureAD => $"AzureAD\\{username}",
                _ => username
            };
        }

        /// <summary>
        /// Throws a plain Exception when the id is unknown. The edited values are saved, and the
        /// record is then re-read through GetCredentialsByIdAsync in a fresh context, so the
        /// returned model holds the stored, decrypted data.
        /// </summary>
        public async Task<PasswordBasedWsCredentialsModel> EditAccountAsync(PasswordBasedWsCredentialsModel account)
        {
            if (account is null)
                throw new ArgumentNullException(nameof(account));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(account.Id);
            if (entity is null)
                throw new Exception($"Account with id '{account.Id}' not found");

            string newLogin = FormatLogin(account.UserName, account.Domain, account.Type);

            // Avoid duplicates
            var attachedEntry = await dbContext.WorkstationAccounts.FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(account.Id));
            // Only the first workstation whose list contains this id is checked, against its other
            // credentials with the same login and ServerUrl. An account bound to no workstation
            // skips the check.
            if (attachedEntry is not null)
            {
                var credIds = attachedEntry.PasswordBasedWsCredentialsIds;
                if (await dbContext.PasswordBasedWsCredentials
                    .AnyAsync(c => credIds.Contains(c.Id) && c.Login == newLogin && c.ServerUrl == account.ServerUrl && c.Id != account.Id))
                {
                    throw new AccountAlreadyExistsException();
                }
            }

            entity.Login = newLogin;
            entity.Type = (int)account.Type;
            entity.Domain = account.Type == AccountType.Domain ? account.Domain : null;
            entity.ServerUrl = account.ServerUrl;
            // An empty ServerAccountId keeps the stored value, so this edit cannot clear it.
            if (!string.IsNullOrEmpty(account.ServerAccountId))
                entity.ServerAccountId = account.ServerAccountId;

            // An empty password keeps the stored one and its modification date, so this edit
            // cannot remove a password.
            if (!string.IsNullOrEmpty(account.Password))
            {
                entity.Password = CryptoHelper.Encrypt(account.Password);
                entity.LastModifiedPasswordDateTime = DateTime.Now;
            }

            await dbContext.SaveChangesAsync();
            _logger.LogInformation($"Edited password-based account: {entity.Login} (ID: {account.Id})");

            return account = await GetCredentialsByIdAsync(entity.Id);
        }

        /// <summary>
        /// Moves the id from the first workstation listing it to the workstation with
        /// newWorkstationId, creating that row and copying DesktopName when none exists. If no
        /// workstation lists the account, it only logs a warning. The old row is kept even when its
        /// lists become empty.
        /// </summary>
        public async Task EditWorkstationId(string accountId, string newWorkstationId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var curWorkstation = await dbContext.WorkstationAccounts.FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(accountId));

            if (curWorkstation is null)
            {
                _logger.LogWarning($"No workstation found for account {accountId}");
                return;
            }
            var newWorkstation = await dbContext.WorkstationAccounts.FirstOrDefaultAsync(w => w.WorkstationId == newWorkstationId);
            if (newWorkstation is null)
            {
                newWorkstation = new WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = newWorkstationId,
                    DesktopName = curWorkstation.DesktopName,
                    CreatedDateTime = DateTime.UtcNow,
                    PasswordBasedWsCredentialsIds = new List<string>(),
                    VscWsCredentialsIds = new List<string>(),
                };

                await dbContext.WorkstationAccounts.AddAsync(newWorkstation);
            }
            // The id is removed before the add. If both lookups return the same row, the Contains
            // check fails and the id is appended again, so the binding is kept.
            curWorkstation.PasswordBasedWsCredentialsIds.Remove(accountId);

            if (!newWorkstation.PasswordBasedWsCredentialsIds.Contains(accountId))
                newWorkstation.PasswordBasedWsCredentialsIds.Add(accountId);

            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Moved account {accountId} from workstation {curWorkstation.WorkstationId} to {newWorkstationId}");
        }

        /// <summary>
        /// An unknown id is only logged. Otherwise the id is removed from every workstation list,
        /// and rows left with both lists empty are deleted along with the credential in one save.
        /// </summary>
        public async Task DeleteAccountAsync(PasswordBasedWsCredentialsModel accountModel)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var account = await dbContext.PasswordBasedWsCredentials.FindAsync(accountModel.Id);
            if (account is null)
            {
                _logger.LogWarning($"Account with id '{accountModel.Id}' not found for deletion");
                return;
            }

            var attachedEntries = await dbContext.WorkstationAccounts
                .Where(w => w.PasswordBasedWsCredentialsIds.Contains(accountModel.Id)).ToListAsync();
            foreach (var workstation in attachedEntries)
            {
                workstation.PasswordBasedWsCredentialsIds.Remove(accountModel.Id);
                if (workstation.PasswordBasedWsCredentialsIds.Count == 0 && workstation.VscWsCredentialsIds.Count == 0)
                {
                    dbContext.WorkstationAccounts.Remove(workstation);
                }
            }

            dbContext.PasswordBasedWsCredentials.Remove(account);
            await dbContext.SaveChangesAsync();
            _logger.LogInformation($"Deleted password-based account: {account.Login} (ID: {accountModel.Id})");
        }

        /// <summary>
        /// Throws when the account does not exist. Returns an empty string when no password is
        /// stored, and otherwise returns the decrypted value.
        /// </summary>
        public async Task<string> GetPassword(string accountId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(accountId);
            if (entity is null)
                throw new Exception($"Account with id '{accountId}' not found");
            if (string.IsNullOrEmpty(entity.Password))
                return string.Empty;

            string encrypted = entity.Password;
            string password = CryptoHelper.Decrypt(encrypted);
            return password;
        }

        public async Task SetPasswordAsync(string accountId, string password)
        {
            // An empty password is rejected before a context is opened, so a stored password
            // cannot be blanked through this method.
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Password must not be empty", nameof(password));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(accountId);
            if (entity is null)
                throw new Exception($"Account with id '{accountId}' not found");
            entity.Password = CryptoHelper.Encrypt(password);
            entity.LastModifiedPasswordDateTime = DateTime.Now;
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Set password for account (ID: {accountId})");
        }
    }
}
