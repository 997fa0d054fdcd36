/*
 * Stores password-based workstation credentials in the database, encrypting passwords with
 * CryptoHelper on write and decrypting them on read. Each public method opens its own short-lived
 * context from the factory, so calls share no tracked entities. A WorkstationAccount record keeps
 * lists of credential ids, and create, edit, move and delete keep those lists in step with the
 * credential rows. Logins are stored in the prefixed form built by FormatLogin, and duplicate
 * checks run per server URL, either on that stored form or on the bare name recovered by
 * ExtractUsername.
 */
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
        readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        readonly ILogger<PasswordBasedWsCredentialsService> _logger;

        public PasswordBasedWsCredentialsService(IDbContextFactory<ApplicationContext> dbContextFactory,
            ILogger<PasswordBasedWsCredentialsService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _logger = logger;
        }

        /// <summary>
        /// Has any accounts
        /// </summary>
        public async Task<bool> HasAccountsAsync()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // True as soon as any credential row exists, whether or not a workstation links to it.
            return await dbContext.PasswordBasedWsCredentials.AsNoTracking().AnyAsync();
        }

        /// <summary>
        /// Get  password based workstation account by id
        /// </summary>
        public async Task<PasswordBasedWsCredentialsModel> GetCredentialsByIdAsync(string credentialsId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // An unknown id yields null here, whereas GetPassword and EditAccountAsync throw for
            // the same case.
            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(credentialsId);
            if (entity == null)
                return null;

            // UserName receives the stored prefixed Login (for example ".\\bob" for a Local
            // account), not the bare name the caller supplied at creation. An empty stored
            // password maps to an empty Password with HasPassword false and is never passed to
            // Decrypt.
            var model = new PasswordBasedWsCredentialsModel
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
            return model;
        }

        /// <summary>
        /// Get all password based workstations accounts
        /// </summary>
        public async Task<List<PasswordBasedWsCredentialsModel>> GetAllAccountsAsync()
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            // Password is left out of the projection, so listing decrypts nothing and callers see
            // only HasPassword.
            var entities = await dbContext.PasswordBasedWsCredentials.AsNoTracking()
                .Select(c => new PasswordBasedWsCredentialsModel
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

            return entities;
        }

        /// <summary>
        /// Extracts the username from a login string based on account type
        /// </summary>
        private string ExtractUsername(string login, int accountType)
        {
            // Reverses FormatLogin when the prefix matches the type: Domain "CORP\\bob" splits to
            // ["CORP","bob"] and gives "bob"; Local ".\\bob" and Microsoft "@\\bob" drop two
            // characters; any mismatch returns the login unchanged. A Domain login "A\\b\\c" gives
            // "b", the second segment only.
            var type = (AccountType)accountType;

            if (type == AccountType.Domain && login.Contains('\\'))
            {
                var parts = login.Split('\\');
                return parts.Length > 1 ? parts[1] : login;
            }
            else if (type == AccountType.Local && login.StartsWith(".\\"))
            {
                return login.Substring(2);
            }
            else if (type == AccountType.Microsoft && login.StartsWith("@\\"))
            {
                return login.Substring(2);
            }
            else if (type == AccountType.AzureAD && login.StartsWith("AzureAD\\"))
            {
                // 8 is the length of the "AzureAD\\" prefix, seven letters plus the backslash, so
                // "AzureAD\\bob" gives "bob".
                return login.Substring(8);
            }

            return login;
        }

        /// <summary>
        /// Create new account
        /// </summary>
        public async Task<PasswordBasedWsCredentialsModel> CreateAccountAsync(PasswordBasedWsCredentialsModel credentials, string workstationId = null, string desktopName = null)
        {
            if (credentials == null)
                throw new ArgumentNullException(nameof(credentials));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            // The login is built before the duplicate checks so they compare the same prefixed
            // form that is stored in the rows.
            var login = FormatLogin(credentials.UserName, credentials.Domain, credentials.Type);

            WorkstationAccount wsAccount = null;
            // When several records share the workstation id, FirstOrDefaultAsync takes one of
            // them, and only that record's ids are checked and extended below.
            if (!string.IsNullOrEmpty(workstationId))
            {
                wsAccount = await dbContext.WorkstationAccounts
                    .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
            }

            // With no workstation record, a matching login and server URL anywhere in the table is
            // a duplicate. With a record, only the credentials it lists are compared, so the same
            // login may exist on other workstations.
            if (wsAccount == null)
            {
                var exists = await dbContext.PasswordBasedWsCredentials
                    .Where(c => c.Login == login && c.ServerUrl == credentials.ServerUrl)
                    .AnyAsync();
                if (exists)
                    throw new AccountAlreadyExistsException();
            }
            else
            {
                var existingCredIds = wsAccount.PasswordBasedWsCredentialsIds;
                var exists = await dbContext.PasswordBasedWsCredentials
                    .Where(c => existingCredIds.Contains(c.Id) && c.Login == login && c.ServerUrl == credentials.ServerUrl)
                    .AnyAsync();
                if (exists)
                    throw new AccountAlreadyExistsException();
            }

            var id = Guid.NewGuid().ToString();
            // Local time is used for both timestamps, so a new row starts with equal creation and
            // password-change times.
            var now = DateTime.Now;

            var entity = new PasswordBasedWsCredentials
            {
                Id = id,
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

            // AddAsync only stages the row. The credential and its workstation link are written
            // together by the single SaveChangesAsync below.
            await dbContext.PasswordBasedWsCredentials.AddAsync(entity);

            if (wsAccount != null)
            {
                // The workstation record was loaded by this tracking context, so appending the id
                // links the new credential through the same save.
                wsAccount.PasswordBasedWsCredentialsIds.Add(id);
            }
            else if (!string.IsNullOrEmpty(workstationId))
            {
                var newAccount = new WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = workstationId,
                    DesktopName = desktopName,
                    CreatedDateTime = now,
                    PasswordBasedWsCredentialsIds = new List<string> { id },
                    VscWsCredentialsIds = new List<string>()
                };
                await dbContext.WorkstationAccounts.AddAsync(newAccount);
            }

            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Created password-based account: {login} on workstation {workstationId}");

            // The caller's model is updated in place and returned. It keeps the plaintext Password
            // and the bare UserName, unlike a later read through GetCredentialsByIdAsync.
            credentials.Id = id;
            credentials.CreatedDateTime = now;
            credentials.LastModifiedPasswordDateTime = now;
            return credentials;
        }

        /// <summary>
        /// Formats login based on account type
        /// </summary>
        private string FormatLogin(string username, string domain, AccountType type)
        {
            // For username "bob": Local gives ".\\bob", Domain with "CORP" gives "CORP\\bob" (a
            // null domain gives "\\bob"), Microsoft gives "@\\bob", AzureAD gives "AzureAD\\bob",
            // and any other type leaves "bob" unchanged.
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
        /// Edit account
        /// </summary>
        public async Task<PasswordBasedWsCredentialsModel> EditAccountAsync(PasswordBasedWsCredentialsModel account)
        {
            if (account == null)
                throw new ArgumentNullException(nameof(account));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var entity = await dbContext.PasswordBasedWsCredentials.FindAsync(account.Id);
            // An unknown id raises a plain Exception rather than returning null.
            if (entity == null)
                throw new Exception($"Account with id '{account.Id}' not found");

            var newLogin = FormatLogin(account.UserName, account.Domain, account.Type);

            // Find the workstation that holds this credential
            var wsAccount = await dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(account.Id));
            
            // A credential linked to no workstation skips the duplicate check. The c.Id !=
            // account.Id condition stops the record being edited from counting as its own
            // duplicate when its login is unchanged.
            if (wsAccount != null)
            {
                var credIds = wsAccount.PasswordBasedWsCredentialsIds;
                var exists = await dbContext.PasswordBasedWsCredentials
                    .Where(c => credIds.Contains(c.Id) 
                        && c.Login == newLogin 
                        && c.ServerUrl == account.ServerUrl
                        && c.Id != account.Id)
                    .AnyAsync();
                if (exists)
                    throw new AccountAlreadyExistsException();
            }

            entity.Login = newLogin;
            entity.Type = (int)account.Type;
            // Switching the type away from Domain clears the stored domain.
            entity.Domain = account.Type == AccountType.Domain ? account.Domain : null;
            entity.ServerUrl = account.ServerUrl;
            // An empty ServerAccountId or Password keeps the stored value, so neither can be
            // cleared here. The password-change time moves only when a new password is set.
            if (!string.IsNullOrEmpty(account.ServerAccountId))
                entity.ServerAccountId = account.ServerAccountId;
            if (!string.IsNullOrEmpty(account.Password))
            {
                entity.Password = CryptoHelper.Encrypt(account.Password);
                entity.LastModifiedPasswordDateTime = DateTime.Now;
            }

            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Edited password-based account: {newLogin} (ID: {account.Id})");

            // Return updated account
            account = await GetCredentialsByIdAsync(entity.Id);
            return account;
        }

        /// <summary>
        /// Moves a credential id from the workstation record that lists it to the record for
        /// newWorkstationId. The target is created if missing and copies the source's DesktopName.
        /// The source record is kept even if its lists become empty. When both ids name the same
        /// record, the id is removed and then re-added, so the link survives.
        /// </summary>
        public async Task EditWorkstationId(string accountId, string newWorkstationId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var workstationAccount = await dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(accountId));
            
            if (workstationAccount == null)
            {
                _logger.LogWarning($"No workstation found for account {accountId}");
                // A credential that no workstation lists is left untouched; the method only logs a
                // warning.
                return;
            }

            var newWorkstation = await dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == newWorkstationId);
            
            if (newWorkstation == null)
            {
                newWorkstation = new WorkstationAccount()
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = newWorkstationId,
                    DesktopName = workstationAccount.DesktopName,
                    CreatedDateTime = DateTime.UtcNow,
                    PasswordBasedWsCredentialsIds = new List<string>(),
                    VscWsCredentialsIds = new List<string>()
                };
                await dbContext.WorkstationAccounts.AddAsync(newWorkstation);
            }

            workstationAccount.PasswordBasedWsCredentialsIds.Remove(accountId);
            if (!newWorkstation.PasswordBasedWsCredentialsIds.Contains(accountId))
                newWorkstation.PasswordBasedWsCredentialsIds.Add(accountId);

            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Moved account {accountId} from workstation {workstationAccount.WorkstationId} to {newWorkstationId}");
        }

        /// <summary>
        /// Delete account
        /// </summary>
        public async Task DeleteAccountAsync(PasswordBasedWsCredentialsModel accountModel)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var account = await dbContext.PasswordBasedWsCredentials.FindAsync(accountModel.Id);
            // Deleting an unknown id is a logged no-op rather than an error.
            if (account == null)
            {
                _logger.LogWarning($"Account with id '{accountModel.Id}' not found for deletion");
                return;
            }

            // Remove from workstation accounts
            var workstationAccounts = await dbContext.WorkstationAccounts
                .Where(w => w.PasswordBasedWsCredentialsIds.Contains(accountModel.Id))
                .ToListAsync();

            // Every workstation record listing the id is cleaned, not just the first.
            foreach (var wsAccount in workstationAccounts)
            {
                wsAccount.PasswordBasedWsCredentialsIds.Remove(accountModel.Id);

                // Delete workstation if no accounts left
                if (wsAccount.PasswordBasedWsCredentialsIds.Count == 0 && wsAccount.VscWsCredentialsIds.Count == 0)
                {
                    // The record is removed only when both its password-based and Vsc id lists are
                    // empty, so a workstation still holding Vsc credentials is kept.
                    dbContext.WorkstationAccounts.Remove(wsAccount);
                }
            }

            // The link cleanup and the credential removal are committed by one save.
            dbContext.PasswordBasedWsCredentials.Remove(account);
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Deleted password-based account: {account.Login} (ID: {accountModel.Id})");
        }

        /// <summary>
        /// Unlike CreateAccountAsync, compares bare usernames and the domain for exact,
        /// case-sensitive equality within one workstation and server URL. Example: a stored Domain
        /// row "CORP\\bob" with Domain "CORP" makes ("bob","CORP") return false. A Local row's null
        /// domain becomes "", so it matches only domain "" and not null. An unknown workstation
        /// returns true.
        /// </summary>
        public async Task<bool> IsAccountUnique(string username, string domain, string workstationId, string serverUrl)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var workstationAccount = await dbContext.WorkstationAccounts.AsNoTracking()
                .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
            
            if (workstationAccount == null)
                return true;

            var credIds = workstationAccount.PasswordBasedWsCredentialsIds;
            // Rows are loaded first and filtered by username afterwards in memory, because the
            // comparison goes through ExtractUsername.
            var accounts = await dbContext.PasswordBasedWsCredentials.AsNoTracking()
                .Where(c => credIds.Contains(c.Id) && c.ServerUrl == serverUrl)
                .ToListAsync();

            foreach (var existing in accounts)
            {
                var existingUserName = ExtractUsername(existing.Login, existing.Type);
                if (existingUserName == username && (existing.Domain ?? string.Empty) == domain)
                    return false;
            }

            return true;
        }

        public async Task<string> GetPassword(string accountId)
        {
            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var account = await dbContext.PasswordBasedWsCredentials.FindAsync(accountId);
            // An unknown id raises a plain Exception, and an empty stored password returns an
            // empty string without decrypting.
            if (account == null)
                throw new Exception($"Account with id '{accountId}' not found");

            return string.IsNullOrEmpty(account.Password) ? string.Empty : CryptoHelper.Decrypt(account.Password);
        }

        public async Task SetPasswordAsync(string accountId, string password)
        {
            // Null or empty passwords are rejected, so this method cannot clear a stored password.
            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Password must not be empty", nameof(password));

            using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var account = await dbContext.PasswordBasedWsCredentials.FindAsync(accountId);
            if (account == null)
                throw new Exception($"Account with id '{accountId}' not found");

            account.Password = CryptoHelper.Encrypt(password);
            // Setting a password also moves the password-change timestamp, in local time as in
            // CreateAccountAsync and EditAccountAsync.
            account.LastModifiedPasswordDateTime = DateTime.Now;
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Set password for account (ID: {accountId})");
        }
    }
}
