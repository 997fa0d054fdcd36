/*
 * Manages password-based workstation credentials through an EF Core context, together with
 * workstation records that hold credential ids in their PasswordBasedWsCredentialsIds lists.
 * Credentials and workstations are linked only through those id lists, so creating, moving and
 * deleting each change both sides and then commit them with one SaveChangesAsync. Logins are
 * stored in a type-specific prefixed form built by FormatLogin and turned back into bare usernames
 * by ExtractUsername. Duplicate checks compare logins only among the credentials of one
 * workstation. Passwords go through CryptoHelper.Encrypt when written and come back through
 * CryptoHelper.Decrypt only in GetPassword.
 */
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using AccountType = CyneZa.Models.Workstations.AccountType;
using CyneZa.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Services
{
    public class PasswordBasedAccountsService : IPasswordBasedAccountsService
    {
        /// <summary>
        /// Every method uses this one context, so each entity a method queries stays tracked, and
        /// its changes are written by that method's single SaveChangesAsync call.
        /// </summary>
        private readonly ApplicationContext _dbContext;
        private readonly ILogger<PasswordBasedAccountsService> _logger;

        public PasswordBasedAccountsService(ApplicationContext dbContext, ILogger<PasswordBasedAccountsService> logger)
        {
            _dbContext = dbContext;
            _logger = logger;
        }

        /// <summary>
        /// True as soon as any credential row exists, whether or not a workstation lists it.
        /// HasAccounts runs the same query synchronously.
        /// </summary>
        public async Task<bool> HasAccountsAsync()
        {
            return await _dbContext.PasswordBasedWsCredentials.AnyAsync();
        }

        public bool HasAccounts()
        {
            return _dbContext.PasswordBasedWsCredentials.Any();
        }

        public async Task<List<PasswordBasedAccountModel>> GetAllAccountsAsync()
        {
            // Both tables are loaded completely into memory and joined in code, so the cost grows
            // with the total row count.
            var credentials = await _dbContext.PasswordBasedWsCredentials.ToListAsync();
            var workstations = await _dbContext.WorkstationAccounts.ToListAsync();

            // Create lookup dictionary for faster access
            var credentialToWorkstation = new Dictionary<string, WorkstationAccount>();
            foreach (var ws in workstations)
            {
                foreach (var credId in ws.PasswordBasedWsCredentialsIds)
                {
                    // When several workstations list the same credential id, the first one
                    // enumerated wins. The query has no OrderBy, so the result order decides which
                    // one that is.
                    if (!credentialToWorkstation.ContainsKey(credId))
                    {
                        credentialToWorkstation[credId] = ws;
                    }
                }
            }

            var result = new List<PasswordBasedAccountModel>();
            foreach (var cred in credentials)
            {
                // A credential that no workstation lists is still returned, with empty
                // WorkstationId and DesktopName. Password is copied from the stored field without
                // Decrypt. IsRoamingAccount is the inverse of IsEditable, matching how
                // CreateAccountAsync stores it.
                var accountModel = new PasswordBasedAccountModel
                {
                    Id = cred.Id,
                    WorkstationId = credentialToWorkstation.ContainsKey(cred.Id)
                        ? credentialToWorkstation[cred.Id].WorkstationId
                        : string.Empty,
                    DesktopName = credentialToWorkstation.ContainsKey(cred.Id)
                        ? credentialToWorkstation[cred.Id].DesktopName
                        : string.Empty,
                    UserName = ExtractUsername(cred.Login, cred.Type),
                    Type = (AccountType)cred.Type,
                    Domain = cred.Domain ?? string.Empty,
                    Password = cred.Password,
                    IsRoamingAccount = !cred.IsEditable,
                    CreatedDateTime = cred.CreatedDateTime,
                    LastModifiedPasswordDateTime = cred.LastModifiedPasswordDateTime,
                    ServerUrl = cred.ServerUrl,
                    IsCloudServer = cred.IsCloudServer,
                    SSOAccountId = cred.ServerAccountId ?? string.Empty
                };

                result.Add(accountModel);
            }

            return result;
        }

        /// <summary>
        /// Extracts username from login based on login format conventions
        /// </summary>
        private string ExtractUsername(string login, int accountType)
        {
            // The int is cast without a range check. Any value that matches none of the cases
            // below falls through, and the login is returned unchanged.
            var type = (AccountType)accountType;

            // Domain account with DOMAIN\username format
            if (type == AccountType.Domain && login.Contains('\\'))
            {
                var parts = login.Split('\\');
                // For example, "CORP\bob" becomes "bob". "A\B\C" yields "B", and "CORP\" yields an
                // empty string, because Split returns the two parts "CORP" and "".
                return parts.Length > 1 ? parts[1] : login;
            }

            // Local account with .\username format
            if (type == AccountType.Local && login.StartsWith(".\\"))
            {
                // Drops the two-character ".\" prefix that FormatLogin adds for Local accounts.
                return login.Substring(2);
            }

            // Microsoft account with @\username format
            if (type == AccountType.Microsoft && login.StartsWith("@\\"))
            {
                return login.Substring(2);
            }

            // AzureAD account with AzureAD\username format
            if (type == AccountType.AzureAD && login.StartsWith("AzureAD\\"))
            {
                // 8 is the length of the "AzureAD\" prefix, so "AzureAD\bob" becomes "bob".
                return login.Substring(8);
            }

            // If no standard format, return login as-is
            return login;
        }

        /// <summary>
        /// The duplicate check only covers the workstation named by account.WorkstationId and
        /// compares the fully formatted login, so the same login can exist on other workstations.
        /// If that workstation has no record yet, one is created holding only the new credential
        /// id.
        /// </summary>
        public async Task<PasswordBasedAccountModel> CreateAccountAsync(PasswordBasedAccountModel account)
        {
            if (account is null)
                throw new ArgumentNullException(nameof(account));
            // Format the login correctly based on account type
            string formattedLogin = FormatLogin(account.UserName, account.Domain, account.Type);

            // Check if the workstation already has an account with the same login
            var workstationAccount = await _dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == account.WorkstationId);

            if (workstationAccount is not null)
            {
                // The id list is held in a local so that EF can translate the Contains below into
                // a comparison against its values.
                var matchingCredId = workstationAccount.PasswordBasedWsCredentialsIds;

                var exists = await _dbContext.PasswordBasedWsCredentials
                    .Where(c => matchingCredId.Contains(c.Id) && c.Login == formattedLogin)
                    .AnyAsync();

                if (exists)
                    throw new AccountAlreadyExistsException();
            }

            // Create the credential
            var id = Guid.NewGuid().ToString();
            // One timestamp is reused for the credential's two dates and for a newly created
            // workstation's CreatedDateTime, so all of them match exactly.
            var now = DateTime.UtcNow;

            // Domain is kept only for Domain accounts. A blank SSOAccountId is stored as null.
            // DetermineServerAccountType queries the database synchronously while this object is
            // being built.
            var credential = new PasswordBasedWsCredentials
            {
                Id = id,
                Login = formattedLogin,
                ServerUrl = account.ServerUrl,
                CreatedDateTime = now,
                Password = CryptoHelper.Encrypt(account.Password),
                Domain = account.Type == AccountType.Domain ? account.Domain : null,
                Type = (int)account.Type,
                IsEditable = !account.IsRoamingAccount,
                IsCloudServer = account.IsCloudServer,
                LastModifiedPasswordDateTime = now,
                ServerAccountId = string.IsNullOrWhiteSpace(account.SSOAccountId) ? null : account.SSOAccountId,
                ServerAccountType = DetermineServerAccountType(account.SSOAccountId)
            };

            _dbContext.PasswordBasedWsCredentials.Add(credential);

            // Link to workstation
            if (workstationAccount is not null)
            {
                // Adding to the tracked list marks the workstation as modified, so the new
                // credential and its link are saved together by the call below.
                workstationAccount.PasswordBasedWsCredentialsIds.Add(id);
            }
            else
            {
                var newWorkstation = new WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = account.WorkstationId,
                    DesktopName = account.DesktopName,
                    CreatedDateTime = now,
                    PasswordBasedWsCredentialsIds = new List<string> { id },
                    VscWsCredentialsIds = new List<string>()
                };
                _dbContext.WorkstationAccounts.Add(newWorkstation);
            }

            // Id and the dates are copied onto the model only after this call, so if saving
            // throws, the caller's model keeps its original values.
            await _dbContext.SaveChangesAsync();

            _logger.LogInformation($"Created password-based account: {formattedLogin} on workstation {account.WorkstationId}");

            // After successful save, set properties needed for OTP operations
            account.Id = id;
            account.CreatedDateTime = now;
            account.LastModifiedPasswordDateTime = now;

            // Returns the same model instance it was given, now updated with the generated Id and
            // timestamps.
            return account;
        }

        /// <summary>
        /// Formats the login string correctly based on account type and domain settings
        /// </summary>
        private string FormatLogin(string username, string domain, AccountType type)
        {
            // With username "bob": Local gives ".\bob", Domain with domain "CORP" gives
            // "CORP\bob", Microsoft gives "@\bob" and AzureAD gives "AzureAD\bob". Any other type
            // stores the bare username. ExtractUsername strips these same prefixes.
            return type switch
            {
                AccountType.Local => $".\\{username}",
                AccountType.Domain => $"{domain}\\{username}",
                AccountType.Microsoft => $"@\\{username}",
                AccountType.AzureAD => $"AzureAD\\{username}",
                _ => username,
            };
        }

        /// <summary>
        /// Returns null when the id is blank or is found in neither table.
        /// </summary>
        private string DetermineServerAccountType(string ssoAccountId)
        {
            if (string.IsNullOrWhiteSpace(ssoAccountId))
                return null;

            // ValvavanSSO is checked before Fido2, so an id present in both tables is typed as
            // ValvavanSSO. Both queries run synchronously.
            if (_dbContext.ValvavanSSOAccounts.Any(a => a.Id == ssoAccountId))
                return "ValvavanSSO";

            if (_dbContext.Fido2Credentials.Any(c => c.Id == ssoAccountId))
                return "Fido2";

            return null;
        }

        public async Task<PasswordBasedAccountModel> EditAccountAsync(PasswordBasedAccountModel account)
        {
            if (account is null)
                throw new ArgumentNullException(nameof(account));

            // Looks the credential up by primary key. A missing id throws a plain Exception, not
            // AccountAlreadyExistsException.
            var credential = await _dbContext.PasswordBasedWsCredentials.FindAsync(account.Id);
            if (credential is null)
                throw new Exception($"Account with id '{account.Id}' not found");

            // Format the login appropriately based on account type
            var newLogin = FormatLogin(account.UserName, account.Domain, account.Type);

            // Check uniqueness
            var workstationAccount = await _dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(account.Id));

            // The workstation is found by which record lists this credential id, not by
            // account.WorkstationId. The check skips the credential itself, so saving an unchanged
            // login does not count as a duplicate.
            if (workstationAccount is not null)
            {
                var otherCredIds = workstationAccount.PasswordBasedWsCredentialsIds;
                var exists = await _dbContext.PasswordBasedWsCredentials
                    .Where(c => otherCredIds.Contains(c.Id) &&
                               c.Login == newLogin &&
                               c.Id != account.Id)
                    .AnyAsync();

                if (exists)
                    throw new AccountAlreadyExistsException();
            }

            // Update credential - don't modify WorkstationId
            credential.Login = newLogin;
            // Only the login, type, domain, editability, server URL and, when given, the password
            // change here. IsCloudServer and the server account fields keep their stored values.
            credential.Type = (int)account.Type;
            credential.Domain = account.Type == AccountType.Domain ? account.Domain : null;
            credential.IsEditable = !account.IsRoamingAccount;
            credential.ServerUrl = account.ServerUrl;

            // A null or empty password keeps the stored encrypted password and its
            // LastModifiedPasswordDateTime.
            if (!string.IsNullOrEmpty(account.Password))
            {
                credential.Password = CryptoHelper.Encrypt(account.Password);
                credential.LastModifiedPasswordDateTime = DateTime.UtcNow;
            }

            await _dbContext.SaveChangesAsync();

            _logger.LogInformation($"Edited password-based account: {newLogin} (ID: {account.Id})");

            // Return the account with the username taken back out of the formatted login
            account.UserName = ExtractUsername(newLogin, (int)account.Type);
            // Running the formatted login back through ExtractUsername makes the returned UserName
            // match what GetAllAccountsAsync would show. For example, Domain type with "bob" and
            // "CORP" gives "CORP\bob" and then "bob" again.
            return account;
        }

        /// <summary>
        /// If no workstation lists the account, this method logs a warning and changes nothing. A
        /// target workstation created here takes its DesktopName from the current one.
        /// </summary>
        public async Task EditWorkstationId(string accountId, string newWorkstationId)
        {
            // Find current workstation
            var currentWorkstation = await _dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.PasswordBasedWsCredentialsIds.Contains(accountId));

            if (currentWorkstation is null)
            {
                _logger.LogWarning($"No workstation found for account {accountId}");
                return;
            }

            // Find or create target workstation
            var targetWorkstation = await _dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == newWorkstationId);

            if (targetWorkstation is null)
            {
                targetWorkstation = new WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = newWorkstationId,
                    DesktopName = currentWorkstation.DesktopName,
                    CreatedDateTime = DateTime.UtcNow,
                    PasswordBasedWsCredentialsIds = new List<string>(),
                    VscWsCredentialsIds = new List<string>()
                };
                _dbContext.WorkstationAccounts.Add(targetWorkstation);
            }

            // Move account
            currentWorkstation.PasswordBasedWsCredentialsIds.Remove(accountId);
            // This guard keeps the target list free of duplicate ids. If the target is the current
            // workstation, the Remove above and the Add here leave the id listed exactly once.
            if (!targetWorkstation.PasswordBasedWsCredentialsIds.Contains(accountId))
            {
                targetWorkstation.PasswordBasedWsCredentialsIds.Add(accountId);
            }

            await _dbContext.SaveChangesAsync();

            _logger.LogInformation($"Moved account {accountId} from workstation {currentWorkstation.WorkstationId} to {newWorkstationId}");
        }

        public async Task DeleteAccountAsync(PasswordBasedAccountModel accountModel)
        {
            var credential = await _dbContext.PasswordBasedWsCredentials.FindAsync(accountModel.Id);
            if (credential is null)
            {
                _logger.LogWarning($"Account with id '{accountModel.Id}' not found for deletion");
                return;
            }

            // Remove from workstations
            var workstations = await _dbContext.WorkstationAccounts
                .Where(w => w.PasswordBasedWsCredentialsIds.Contains(accountModel.Id))
                .ToListAsync();

            // The id is removed from every workstation that lists it, not only the first one as in
            // the FirstOrDefault lookups used by the other methods.
            foreach (var workstation in workstations)
            {
                workstation.PasswordBasedWsCredentialsIds.Remove(accountModel.Id);
            }

            _dbContext.PasswordBasedWsCredentials.Remove(credential);
            await _dbContext.SaveChangesAsync();

            // Login is still readable after Remove because the entity object stays in memory.
            _logger.LogInformation($"Deleted password-based account: {credential.Login} (ID: {accountModel.Id})");
        }

        /// <summary>
        /// Compares bare usernames and domains rather than formatted logins, among credentials on
        /// this workstation with the same serverUrl. A stored null domain counts as an empty
        /// string, so a non-domain account matches only when domain is "". Returns true when no
        /// record exists for workstationId.
        /// </summary>
        public async Task<bool> IsAccountUnique(string username, string domain, string workstationId, string serverUrl)
        {
            var workstationAccount = await _dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

            if (workstationAccount is null)
                return true;

            var matchingCredIds = workstationAccount.PasswordBasedWsCredentialsIds;

            var existingCredentials = await _dbContext.PasswordBasedWsCredentials
                .Where(c => matchingCredIds.Contains(c.Id) &&
                       c.ServerUrl == serverUrl)
                .ToListAsync();

            return !existingCredentials.Any(c =>
            {
                var extractedUsername = ExtractUsername(c.Login, c.Type);
                return extractedUsername == username &&
                       (c.Domain ?? string.Empty) == domain;
            });
        }

        public async Task<string> GetPassword(string accountId)
        {
            var credential = await _dbContext.PasswordBasedWsCredentials.FindAsync(accountId);
            if (credential is null)
                throw new Exception($"Account with id '{accountId}' not found");

            // The only method that returns a decrypted password. A missing id throws a plain
            // Exception.
            return CryptoHelper.Decrypt(credential.Password);
        }
    }
}
