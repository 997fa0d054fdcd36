/*
 * Keeps virtual smart card logon credentials in the application database, each tied to a
 * workstation account whose VscWsCredentialsIds list holds the credential ids. Every method opens
 * its own context from the factory, so no tracked state is shared between calls and each change is
 * committed by one SaveChangesAsync. Creation checks uniqueness per workstation, encrypts the PIN
 * and adds or extends the workstation account. Deletion unlinks the id and drops accounts left
 * with no credentials. An encrypted, Base64-encoded HOTP secret must be set through
 * UpdateHotpSecret before GetOfflinePasswordAsync can hand out counter-based passwords, and each
 * password advances the stored counter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Communication.Security;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using CyneZa.Security;
using CyneZa.Utils;

namespace CyneZa.Services;

/// <summary>
/// Maps between VscWsCredentials entities and VscWsCredentialsModel objects. Models use
/// DateTime.MinValue where the entity's LastLogonTime is null, and some of the mappings replace a
/// null domain with an empty string.
/// </summary>
public class VscWsCredentialsService(
    IDbContextFactory<ApplicationContext> dbContextFactory,
    ILogger<VscWsCredentialsService> logger
) : IVscWsCredentialsService
{
    /// <summary>
    /// A new context is created for each call and disposed at its end, so entities loaded in one
    /// method are never tracked by another.
    /// </summary>
    private readonly IDbContextFactory<ApplicationContext> _dbContextFactory = dbContextFactory;
    private readonly ILogger<VscWsCredentialsService> _logger = logger;

    /// <summary>
    /// Throws before anything is written when a credential with the same login, domain and server
    /// URL is already linked to the same workstation. The returned model is built from the
    /// arguments, not reloaded, so its offline-password fields all start at zero or false.
    /// </summary>
    public async Task<VscWsCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId, string desktopName, string vscName,
        string userName, string domain, string fullDomain, string vscPin, char offlineId, string serverUrl, bool isCloudServer, string serverAccountId)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();

        // The check runs on this method's own context, the same one that later adds the credential
        // and the account.
        bool unique = await AreCredentialsUnique(userName, domain, workstationId, serverUrl, dbContext);
        if (!unique)
            throw new Exception("Such credentials already exist");

        // This one string is both the entity key and the value linked into the workstation
        // account's list, so both places must use it.
        string credentialId = Guid.NewGuid().ToString();
        DateTime now = DateTime.UtcNow;

        // The server account id goes into exactly one of the two columns. For isCloudServer true
        // and id "abc", V4SSOAccountId is "abc" and V3SSOAccountId is null, and a blank id leaves
        // both null. All HOTP fields start empty, so no offline password exists until
        // UpdateHotpSecret runs.
        VscWsCredentials credentials = new()
        {
            Id = credentialId,
            VscName = vscName,
            Login = userName,
            ServerUrl = serverUrl,
            CreatedDateTime = now,
            Domain = string.IsNullOrWhiteSpace(domain) ? null : domain,
            FullDomain = string.IsNullOrWhiteSpace(fullDomain) ? null : fullDomain,
            Pin = CryptoHelper.Encrypt(vscPin),
            OfflineId = offlineId,
            IsCloudServer = isCloudServer,
            V3SSOAccountId = !isCloudServer && !string.IsNullOrWhiteSpace(serverAccountId) ? serverAccountId : null,
            V4SSOAccountId = isCloudServer && !string.IsNullOrWhiteSpace(serverAccountId) ? serverAccountId : null,
            OtpCodeLength = 0,
            HotpMaxCounts = 0,
            Counter = 0,
            HasOfflinePassword = false,
            HotpSecret = null,
            LastLogonTime = null,
        };
        await dbContext.VscWsCredentials.AddAsync(credentials);

        // Link the VSC credentials entry to a workstation  account
        WorkstationAccount workstationAccount = await dbContext.WorkstationAccounts.
            FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
        // Only the first account that matches workstationId is used. When none exists, a new one
        // is created that holds just this credential and an empty password-based list, so the
        // delete logic can count both lists.
        if (workstationAccount is not null)
        {
            workstationAccount.VscWsCredentialsIds.Add(credentialId);
        }
        else
        {
            // Create a new workstation account and link with VSC auth credentials
            workstationAccount = new()
            {
                Id = Guid.NewGuid().ToString(),
                WorkstationId = workstationId,
                DesktopName = desktopName,
                CreatedDateTime = now,
                PasswordBasedWsCredentialsIds = [],
                VscWsCredentialsIds = [credentialId]
            };
            await dbContext.WorkstationAccounts.AddAsync(workstationAccount);
        }
        // One save commits the new credential and the account change together.
        await dbContext.SaveChangesAsync();

        _logger.LogInformation($"Created VSC credentials: {userName} on workstation {workstationId}");

        return new()
        {
            Id = credentialId,
            VscName = vscName,
            UserName = userName,
            Domain = domain ?? string.Empty,
            FullDomain = fullDomain ?? string.Empty,
            CreatedDateTime = now,
            LastLogonTime = DateTime.MinValue,
            OfflineId = offlineId,
            ServerUrl = serverUrl,
            IsCloudServer = isCloudServer,
            V3SSOAccountId = !isCloudServer ? serverAccountId : null,
            V4SSOAccountId = isCloudServer ? serverAccountId : null,
            HasOfflinePassword = false,
            Counter = 0,
            HotpMaxCounts = 0,
            OtpCodeLength = 0,
            LastModifiedPasswordDateTime = now,
        };
    }

    /// <summary>
    /// Finds the entity by the model's id. A missing id only logs a warning and nothing is thrown.
    /// </summary>
    public async Task DeleteVscCredentialsAsync(VscWsCredentialsModel credentialsModel)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();

        VscWsCredentials vscCredentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (vscCredentials is not null)
        {
            // An id may sit in more than one account's list, so every account that holds it is
            // loaded and unlinked.
            List<WorkstationAccount> wsAccounts = await dbContext.WorkstationAccounts
                .Where(w => w.VscWsCredentialsIds.Contains(credentialsModel.Id))
                .ToListAsync();

            foreach (WorkstationAccount account in wsAccounts)
            {
                account.VscWsCredentialsIds.Remove(credentialsModel.Id);
                // An account left with neither password-based nor VSC ids is removed in the same
                // save. For example, an account whose only link was this credential disappears
                // with it.
                if (account.PasswordBasedWsCredentialsIds.Count == 0 &&
                    account.VscWsCredentialsIds.Count == 0)
                {
                    // Remove workstation account if it does not have any credentials linked
                    dbContext.WorkstationAccounts.Remove(account);
                }
            }

            dbContext.VscWsCredentials.Remove(vscCredentials);

            await dbContext.SaveChangesAsync();
            _logger.LogInformation($"Deleted VSC credentials: {vscCredentials.Login} (ID: {credentialsModel.Id})");
        }
        else
        {
            _logger.LogWarning($"VSC credentials with id '{credentialsModel.Id}' not found for deletion");
        }
    }

    /// <summary>
    /// Only LastLogonTime and ServerUrl are copied back from the model, and other changes to the
    /// model are ignored. An unknown id does nothing.
    /// </summary>
    public async Task EditVscCredentialsAsync(VscWsCredentialsModel credentialsModel)
    {
        if (credentialsModel is null)
            throw new ArgumentNullException(nameof(credentialsModel));

        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials credentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (credentials is not null)
        {
            // Models represent a null LastLogonTime as DateTime.MinValue, so that value is turned
            // back into null before storing.
            credentials.LastLogonTime = credentialsModel.LastLogonTime == DateTime.MinValue
                ? null : credentialsModel.LastLogonTime;
            
            credentials.ServerUrl = credentialsModel.ServerUrl;

            await dbContext.SaveChangesAsync();
            _logger.LogInformation($"Edited VSC credentials (ID: {credentialsModel.Id})");
        }
    }

    public async Task<List<VscWsCredentialsModel>> GetAllVscCredentialsAsync()
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        // The rows are only projected into models, so nothing needs tracking. Unlike
        // GetVscCredentials, null domains stay null here.
        List<VscWsCredentialsModel> collection = await dbContext.VscWsCredentials
            .AsNoTracking()
            .Select(credential => new VscWsCredentialsModel
            {
                Id = credential.Id,
                VscName = credential.VscName,
                UserName = credential.Login,
                Domain = credential.Domain,
                FullDomain = credential.FullDomain,
                OfflineId = credential.OfflineId,
                ServerUrl = credential.ServerUrl,
                IsCloudServer = credential.IsCloudServer,
                V3SSOAccountId = credential.V3SSOAccountId,
                V4SSOAccountId = credential.V4SSOAccountId,
                CreatedDateTime = credential.CreatedDateTime,
                OtpCodeLength = credential.OtpCodeLength,
                HotpMaxCounts = credential.HotpMaxCounts,
                Counter = credential.Counter,
                HasOfflinePassword = credential.HasOfflinePassword,
                LastLogonTime = credential.LastLogonTime ?? DateTime.MinValue
            }).ToListAsync();
        return collection;
    }

    /// <summary>
    /// Returns the decrypted PIN. It returns an empty string both when the id is unknown and when
    /// no PIN is stored, so a caller cannot tell these cases apart.
    /// </summary>
    public async Task<string> GetPinAsync(string id)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials vscCredentials = await dbContext.VscWsCredentials.FindAsync(id);
        if (vscCredentials is not null && !string.IsNullOrWhiteSpace(vscCredentials.Pin))
        {
            string pin = CryptoHelper.Decrypt(vscCredentials.Pin);
            return pin;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Replaces any earlier secret and restarts the counter at zero, so passwords are handed out
    /// again from the first position. The caller's model is updated only after the save succeeds,
    /// which keeps it in step with the row. An unknown id changes nothing.
    /// </summary>
    public async Task UpdateHotpSecret(VscWsCredentialsModel credentialsModel, byte[] hotpSecret, byte hotpCodeLength, uint maxCounts)
    {
        if (credentialsModel is null)
            throw new ArgumentNullException(nameof(credentialsModel));

        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials vscCredentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (vscCredentials is not null)
        {
            // The encrypted bytes are kept as Base64 text. GetOfflinePasswordAsync reverses this
            // order, decoding first and decrypting second.
            byte[] encryptedValue = CryptoHelper.Encrypt(hotpSecret);
            vscCredentials.HotpSecret = Convert.ToBase64String(encryptedValue);
            vscCredentials.Counter = 0;
            vscCredentials.HotpMaxCounts = maxCounts;
            vscCredentials.OtpCodeLength = hotpCodeLength;
            vscCredentials.HasOfflinePassword = true;
            await dbContext.SaveChangesAsync();

            credentialsModel.Counter = vscCredentials.Counter;
            credentialsModel.HotpMaxCounts = vscCredentials.HotpMaxCounts;
            credentialsModel.OtpCodeLength = vscCredentials.OtpCodeLength;
            credentialsModel.HasOfflinePassword = true;
            _logger.LogInformation($"Updated HOTP secret for VSC credentials (ID: {credentialsModel.Id})");
        }
    }

    /// <summary>
    /// Does nothing when the id is unknown or no secret is stored. Counter, HotpMaxCounts and
    /// OtpCodeLength keep their values; only the secret and the flag are cleared.
    /// </summary>
    public async Task DeleteHotpSecret(VscWsCredentialsModel credentialsModel)
    {
        if (credentialsModel is null)
            throw new ArgumentNullException(nameof(credentialsModel));

        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials vscCredentials = await dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (vscCredentials is not null && vscCredentials.HotpSecret is not null)
        {
            vscCredentials.HotpSecret = null;
            vscCredentials.HasOfflinePassword = false;
            await dbContext.SaveChangesAsync();

            credentialsModel.HasOfflinePassword = false;
            _logger.LogInformation($"Deleted HOTP secret for VSC credentials (ID: {credentialsModel.Id})");
        }
    }

    /// <summary>
    /// Returns an empty string when no secret is stored. Otherwise it returns one new password per
    /// call.
    /// </summary>
    public async Task<string> GetOfflinePasswordAsync(VscWsCredentialsModel vscAuthCredentialsModel)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials credentials = await dbContext.VscWsCredentials.FindAsync(vscAuthCredentialsModel.Id);
        if (credentials is not null && credentials.HotpSecret is not null)
        {
            // Counter holds the number of passwords already issued. With HotpMaxCounts 10, calls
            // at Counter 0 to 9 succeed, and the eleventh call, at Counter 10, throws without
            // changing the database.
            if (credentials.Counter >= credentials.HotpMaxCounts)
                throw new AllOfflinePasswordsIsUsedException();

            byte[] encryptedValueArray = Convert.FromBase64String(credentials.HotpSecret);
            byte[] hotpSecret = CryptoHelper.Decrypt(encryptedValueArray);
            // The password uses the counter value from before the increment, so the first password
            // after UpdateHotpSecret is built from counter 0.
            string password = GetOfflinePassword(credentials.OfflineId, hotpSecret, credentials.OtpCodeLength, credentials.Counter);

            // The counter is advanced and saved before the password is returned. If the save
            // throws, the caller never receives a password whose counter was not stored.
            credentials.Counter++;
            vscAuthCredentialsModel.Counter = credentials.Counter;
            await dbContext.SaveChangesAsync();

            _logger.LogInformation($"Generated offline password for VSC credentials (ID: {vscAuthCredentialsModel.Id})");

            return password;
        }
        else
        {
            // Return an empty string if no HOTP secret stored
            return string.Empty;
        }
    }

    /// <summary>
    /// Overload for callers that have no context: it opens one and hands it to the private check.
    /// </summary>
    public async Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        return await AreCredentialsUnique(username, domain, workstationId, serverUrl, dbContext);
    }

    /// <summary>
    /// Returns true when the workstation has no account yet. Otherwise it returns false only if a
    /// credential linked to that account has the same login, domain and server URL.
    /// </summary>
    private async Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl, ApplicationContext dbContext)
    {
        WorkstationAccount workstationAccount = await dbContext.WorkstationAccounts
           .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
        if (workstationAccount is null)
            return true;

        // Only credentials linked to this workstation count, so the same login on another
        // workstation leaves the result true.
        List<string> credIds = workstationAccount.VscWsCredentialsIds;
        return !await dbContext.VscWsCredentials.
            AnyAsync(c => credIds.Contains(c.Id) &&
            c.Login == username &&
            c.Domain == (string.IsNullOrWhiteSpace(domain) ? null : domain) &&
            c.ServerUrl == serverUrl);
    }

    /// <summary>
    /// Works like AreCredentialsUnique but ignores the domain. A matching login and server URL with
    /// any domain on that workstation counts as a duplicate.
    /// </summary>
    public async Task<bool> AreCredentialsUniqueEntraId(string username,  string workstationId, string serverUrl)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        WorkstationAccount workstationAccount = await dbContext.WorkstationAccounts
           .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
        if (workstationAccount is null)
            return true;

        List<string> credIds = workstationAccount.VscWsCredentialsIds;
        return !await dbContext.VscWsCredentials.
            AnyAsync(c => credIds.Contains(c.Id) &&
            c.Login == username &&
            c.ServerUrl == serverUrl);
    }


    /// <summary>
    /// Returns null when the workstation has no account or no linked credential matches. On a
    /// match, null domains become empty strings and LastModifiedPasswordDateTime is taken from
    /// CreatedDateTime.
    /// </summary>
    public async Task<VscWsCredentialsModel> GetVscCredentials(string username, string domain, string workstationId, string serverUrl)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        WorkstationAccount workstationAccount = await dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);
        if (workstationAccount is null)
            return null;

        List<string> credIds = workstationAccount.VscWsCredentialsIds;
        VscWsCredentials entity = await dbContext.VscWsCredentials.
            FirstOrDefaultAsync(c => credIds.Contains(c.Id) &&
            c.Login == username &&
            c.Domain == (string.IsNullOrWhiteSpace(domain) ? null : domain) &&
            c.ServerUrl == serverUrl);

        if (entity is not null)
        {
            return new VscWsCredentialsModel()
            {
                Id = entity.Id,
                UserName = entity.Login,
                VscName = entity.VscName,
                Domain = entity.Domain ?? string.Empty,
                FullDomain = entity.FullDomain ?? string.Empty,
                CreatedDateTime = entity.CreatedDateTime,
                LastLogonTime = entity.LastLogonTime ?? DateTime.MinValue,
                LastModifiedPasswordDateTime = entity.CreatedDateTime,
                OfflineId = entity.OfflineId,
                Counter = entity.Counter,
                HotpMaxCounts = entity.HotpMaxCounts,
                OtpCodeLength = entity.OtpCodeLength,
                HasOfflinePassword = entity.HasOfflinePassword,
                ServerUrl = entity.ServerUrl,
                IsCloudServer = entity.IsCloudServer,
                V3SSOAccountId = entity.V3SSOAccountId,
                V4SSOAccountId = entity.V4SSOAccountId,
            };
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Looks up by primary key without checking any workstation link, and returns null for an
    /// unknown id.
    /// </summary>
    public async Task<VscWsCredentialsModel> GetCredentialsByIdAsync(string id)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        VscWsCredentials entity = await dbContext.VscWsCredentials.FindAsync(id);
        if (entity is not null)
        {

            return new VscWsCredentialsModel()
            {
                Id = entity.Id,
                VscName = entity.VscName,
                UserName = entity.Login,
                Domain = entity.Domain,
                FullDomain = entity.FullDomain,
                OfflineId = entity.OfflineId,
                ServerUrl = entity.ServerUrl,
                IsCloudServer = entity.IsCloudServer,
                V3SSOAccountId = entity.V3SSOAccountId,
                V4SSOAccountId = entity.V4SSOAccountId,
                CreatedDateTime = entity.CreatedDateTime,
                OtpCodeLength = entity.OtpCodeLength,
                HotpMaxCounts = entity.HotpMaxCounts,
                Counter = entity.Counter,
                HasOfflinePassword = entity.HasOfflinePassword,
                LastLogonTime = entity.LastLogonTime ?? DateTime.MinValue
            };
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Loads every workstation account into memory and scans their VSC id lists. It returns the Id
    /// of the first account that holds the credential id, not its WorkstationId, or an empty string
    /// when no account does.
    /// </summary>
    public async Task<string> GetAssignedToWorkstationId(string id)
    {
        await using ApplicationContext dbContext = await _dbContextFactory.CreateDbContextAsync();
        List<WorkstationAccount> workstationAccounts = await dbContext.WorkstationAccounts.ToListAsync();
        foreach (WorkstationAccount workstationAccount in workstationAccounts)
        {
            if (workstationAccount.VscWsCredentialsIds.Contains(id))
            {
                return workstationAccount.Id;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds the password from an optional offline id prefix, then the code from Hotp, then the
    /// text that HotpCounterConverter.HideCounter derives from that code and the counter. For
    /// offline id 'B' and code 123456 the result starts with B123456. For 'A' no prefix is added
    /// and it starts with 123456.
    /// </summary>
    private string GetOfflinePassword(char offlineId, byte[] hotpSecret, byte otpCodeLength, uint counter)
    {
        Hotp hotp = new(hotpSecret, otpCodeLength);
        string code = hotp.GenerateCode(counter);
        string hiddenCounter = HotpCounterConverter.HideCounter(code, counter);
        StringBuilder sb = new();
        if (offlineId != 'A')
            sb.Append(offlineId);
        sb.Append(code);
        sb.Append(hiddenCounter);
        return sb.ToString();
    }
}
