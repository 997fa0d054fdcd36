/*
 * Stores, reads and updates VSC workstation credentials through the EF Core ApplicationContext.
 * Each VscWsCredentials row is linked to a WorkstationAccount by its id in that account's
 * VscWsCredentialsIds list, not by a foreign key, so every lookup by workstation goes through that
 * list. Creation checks uniqueness per workstation by login, domain and server URL, encrypts the
 * PIN, and adds the id to an existing or new workstation account before a single save. Reads turn
 * null domains and logon times into empty strings and DateTime.MinValue, and edits turn MinValue
 * back into null. Offline passwords need UpdateHotpSecret first; each GetOfflinePasswordAsync call
 * then uses the stored counter once and advances it until HotpMaxCounts is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Communication.Security;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Security;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services;

public class VscAuthCredentialsService : IVscAuthCredentialsService
{
    /// <summary>
    /// Shared by every method; each method that changes data ends with its own SaveChangesAsync on
    /// this context.
    /// </summary>
    private readonly ApplicationContext _dbContext;
    private readonly ILogger<VscAuthCredentialsService> _logger;

    public VscAuthCredentialsService(ApplicationContext dbContext, ILogger<VscAuthCredentialsService> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    /// <summary>
    /// Returns a model built from the inputs, not reread from the database. A whitespace domain is
    /// stored as null but returned unchanged: domain "  " gives entity Domain null and model Domain
    /// "  ". A null sSOAccountId becomes an empty SSOAccountId in the model.
    /// </summary>
    public async Task<VscAuthCredentialsModel> CreateAndSaveVscCredentialsAsync(string workstationId, string desktopName, string vscName, string userName, string domain, string fullDomain, string vscPin, char offlineId, string serverUrl, bool isCloudServer, string sSOAccountId)
    {
        // Runs as a separate query before anything is staged, so a duplicate throws before the
        // context holds any new entity.
        bool isUnique = await AreCredentialsUnique(userName, domain, workstationId, serverUrl);
        if (!isUnique)
            throw new Exception("Such credentials already exist");

        // Generated up front because the same id is the entity key, the entry added to the
        // workstation's list and the id in the returned model.
        string credentialId = Guid.NewGuid().ToString();
        DateTime now = DateTime.UtcNow;

        // Create VSC credentials
        var vscCredentialsEntity = new VscWsCredentials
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
            // The entity keeps the SSO account id by its type: ValvavanSSO (v3) or Fido2 (v4).
            V3SSOAccountId = DetermineServerAccountType(sSOAccountId) == "ValvavanSSO" ? sSOAccountId : null,
            V4SSOAccountId = DetermineServerAccountType(sSOAccountId) == "Fido2" ? sSOAccountId : null,
            OtpCodeLength = 0,
            HotpMaxCounts = 0,
            Counter = 0,
            HasOfflinePassword = false,
            HotpSecret = null,
            LastLogonTime = null
        };

        // Only staged here; nothing reaches the database until SaveChangesAsync below, so an
        // exception from the workstation query leaves nothing written.
        _dbContext.VscWsCredentials.Add(vscCredentialsEntity);

        // Find existing workstation account or create new one
        var workstationAccount = await _dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

        // Only the first account with this WorkstationId is used, matching how
        // AreCredentialsUnique and GetVscCredentials look accounts up.
        if (workstationAccount != null)
        {
            // The existing account's DesktopName is left as it was; desktopName is used only when
            // a new account is created.
            workstationAccount.VscWsCredentialsIds.Add(credentialId);
        }
        else
        {
            // A new account starts with an empty password-based list and a VSC list holding just
            // this credential id.
            var newWorkstationAccount = new WorkstationAccount
            {
                Id = Guid.NewGuid().ToString(),
                WorkstationId = workstationId,
                DesktopName = desktopName,
                CreatedDateTime = now,
                PasswordBasedWsCredentialsIds = new List<string>(),
                VscWsCredentialsIds = new List<string> { credentialId },
            };
            _dbContext.WorkstationAccounts.Add(newWorkstationAccount);
        }

        // Writes the credential and the workstation link in one save, so either both are stored or
        // neither is.
        await _dbContext.SaveChangesAsync();

        _logger.LogInformation("Created VSC credentials: {userName} on workstation {workstationId}", userName, workstationId);

        // LastLogonTime is DateTime.MinValue here because the entity stores null for a credential
        // that has never logged on.
        return new VscAuthCredentialsModel
        {
            Id = credentialId,
            WorkstationId = workstationId,
            DesktopName = desktopName,
            VscName = vscName,
            UserName = userName,
            Domain = domain ?? string.Empty,
            FullDomain = fullDomain ?? string.Empty,
            CreatedDateTime = now,
            LastLogonTime = DateTime.MinValue,
            OfflineId = offlineId,
            ServerUrl = serverUrl,
            IsCloudServer = isCloudServer,
            SSOAccountId = sSOAccountId ?? string.Empty,
            HasOfflinePassword = false,
            Counter = 0,
            HotpMaxCounts = 0,
            OtpCodeLength = 0
        };
    }

    /// <summary>
    /// Determines if SSO account is ValvavanSSO or Fido2
    /// </summary>
    /// <param name="ssoAccountId">SSO account ID</param>
    /// <returns>"ValvavanSSO", "Fido2" or null</returns>
    private string DetermineServerAccountType(string ssoAccountId)
    {
        // Empty or whitespace ids get no type, so neither SSO account id is stored
        // for them.
        if (string.IsNullOrWhiteSpace(ssoAccountId))
            return null;

        // Check if it's a ValvavanSSO account
        if (_dbContext.ValvavanSSOAccounts.Any(a => a.Id == ssoAccountId))
            return "ValvavanSSO";

        // Check if it's a Fido2 credential
        if (_dbContext.Fido2Credentials.Any(c => c.Id == ssoAccountId))
            return "Fido2";

        // An id found in neither table leaves both V3SSOAccountId and V4SSOAccountId null, though
        // the returned model still carries the raw id. Since ValvavanSSO is checked first, an id
        // present in both tables is stored only as V3SSOAccountId.
        return null;
    }

    /// <summary>
    /// Looks the entity up by the model's Id only, and no other field of the model is used. A
    /// missing id is logged as a warning and does not throw.
    /// </summary>
    public async Task DeleteVscCredentialsAsync(VscAuthCredentialsModel credentialsModel)
    {
        var vscCredentials = await _dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

        if (vscCredentials != null)
        {
            // Remove from WorkstationAccounts
            var workstationAccounts = await _dbContext.WorkstationAccounts
                .Where(w => w.VscWsCredentialsIds.Contains(credentialsModel.Id))
                .ToListAsync();

            // Removes the id from every account whose list contains it, not just the first one, so
            // no workstation keeps pointing to the deleted row.
            foreach (var workstation in workstationAccounts)
            {
                workstation.VscWsCredentialsIds.Remove(credentialsModel.Id);
            }

            // The row removal and the list edits go through the same SaveChangesAsync.
            _dbContext.VscWsCredentials.Remove(vscCredentials);
            await _dbContext.SaveChangesAsync();

            _logger.LogInformation("Deleted VSC credentials: {vscCredentials.Login} (ID: {id})",
                vscCredentials.Login, credentialsModel.Id);
        }
        else
        {
            _logger.LogWarning("VSC credentials with id '{id}' not found for deletion", credentialsModel.Id);
        }
    }

    /// <summary>
    /// Copies only LastLogonTime and ServerUrl from the model; every other field is ignored. An
    /// unknown id does nothing and logs nothing.
    /// </summary>
    public async Task EditVscCredentialsAsync(VscAuthCredentialsModel credentialsModel)
    {
        if (credentialsModel == null)
            throw new ArgumentNullException(nameof(credentialsModel));

        var vscCredentials = await _dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);

        if (vscCredentials != null)
        {
            // Reverses the mapping used by the read methods. A model read for a credential that
            // never logged on carries MinValue, so saving it back keeps the column null.
            vscCredentials.LastLogonTime = credentialsModel.LastLogonTime == DateTime.MinValue ? null : credentialsModel.LastLogonTime;

            vscCredentials.ServerUrl = credentialsModel.ServerUrl;

            await _dbContext.SaveChangesAsync();

            _logger.LogInformation("Edited VSC credentials (ID: {id})", credentialsModel.Id);
        }
    }

    /// <summary>
    /// Loads both tables fully into memory and joins them there through a reverse lookup from
    /// credential id to workstation account. A credential that no account lists gets empty
    /// WorkstationId and DesktopName.
    /// </summary>
    public async Task<List<VscAuthCredentialsModel>> GetAllVscCredentialsAsync()
    {
        var credentials = await _dbContext.VscWsCredentials.ToListAsync();
        var workstationAccounts = await _dbContext.WorkstationAccounts.ToListAsync();

        var workstationLookup = new Dictionary<string, WorkstationAccount>();
        foreach (var workstation in workstationAccounts)
        {
            foreach (var credId in workstation.VscWsCredentialsIds)
            {
                // If two accounts list the same credential id, the first account returned by the
                // query wins.
                if (!workstationLookup.ContainsKey(credId))
                {
                    workstationLookup[credId] = workstation;
                }
            }
        }

        // LastModifiedPasswordDateTime reuses CreatedDateTime. SSOAccountId prefers V4 over V3,
        // and IsRoamingAccount is always false here.
        return credentials.Select(cred => new VscAuthCredentialsModel
        {
            Id = cred.Id,
            WorkstationId = workstationLookup.ContainsKey(cred.Id) ? workstationLookup[cred.Id].WorkstationId : string.Empty,
            DesktopName = workstationLookup.ContainsKey(cred.Id) ? workstationLookup[cred.Id].DesktopName : string.Empty,
            UserName = cred.Login,
            VscName = cred.VscName,
            Domain = cred.Domain ?? string.Empty,
            FullDomain = cred.FullDomain ?? string.Empty,
            CreatedDateTime = cred.CreatedDateTime,
            LastLogonTime = cred.LastLogonTime ?? DateTime.MinValue,
            LastModifiedPasswordDateTime = cred.CreatedDateTime,
            OfflineId = cred.OfflineId,
            Counter = cred.Counter,
            HotpMaxCounts = cred.HotpMaxCounts,
            OtpCodeLength = cred.OtpCodeLength,
            HasOfflinePassword = cred.HasOfflinePassword,
            ServerUrl = cred.ServerUrl,
            IsCloudServer = cred.IsCloudServer,
            SSOAccountId = cred.V4SSOAccountId ?? cred.V3SSOAccountId ?? string.Empty,
            IsRoamingAccount = false
        }).ToList();
    }

    /// <summary>
    /// Returns an empty string both for an unknown id and for a stored PIN that is empty or
    /// whitespace; otherwise it decrypts the stored value.
    /// </summary>
    public async Task<string> GetPinAsync(string id)
    {
        var vscCredentials = await _dbContext.VscWsCredentials.FindAsync(id);
        if (vscCredentials != null && !string.IsNullOrWhiteSpace(vscCredentials.Pin))
        {
            var pin = CryptoHelper.Decrypt(vscCredentials.Pin);
            return pin;
        }
        return string.Empty;
    }

    /// <summary>
    /// Only the model's Id is used.
    /// </summary>
    public Task<string> GetPinAsync(VscAuthCredentialsModel credentialsModel)
    {
        return GetPinAsync(credentialsModel.Id);
    }

    /// <summary>
    /// Replaces any previous secret and resets Counter to 0, so offline passwords restart from
    /// counter 0. An unknown id changes nothing and does not throw.
    /// </summary>
    public async Task UpdateHotpSecret(VscAuthCredentialsModel credentialsModel, byte[] hotpSecret, byte hotpCodeLength, uint maxCounts)
    {
        if (credentialsModel == null)
            throw new ArgumentNullException(nameof(credentialsModel));

        var credentials = await _dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (credentials != null)
        {
            byte[] encryptedSecret = CryptoHelper.Encrypt(hotpSecret);
            // HotpSecret is a string column, so the encrypted bytes are stored as Base64.
            // GetOfflinePasswordAsync reverses this with FromBase64String followed by Decrypt.
            credentials.HotpSecret = Convert.ToBase64String(encryptedSecret);
            credentials.Counter = 0;
            credentials.HotpMaxCounts = maxCounts;
            credentials.OtpCodeLength = hotpCodeLength;
            credentials.HasOfflinePassword = true;

            await _dbContext.SaveChangesAsync();

            // The caller's model is updated only after the save succeeds, so it matches the stored
            // values.
            credentialsModel.Counter = credentials.Counter;
            credentialsModel.HotpMaxCounts = credentials.HotpMaxCounts;
            credentialsModel.OtpCodeLength = credentials.OtpCodeLength;
            credentialsModel.HasOfflinePassword = true;

            _logger.LogInformation("Updated HOTP secret for VSC credentials (ID: {id})", credentialsModel.Id);
        }
    }

    /// <summary>
    /// Clears only the secret and the flag; Counter, HotpMaxCounts and OtpCodeLength keep their
    /// values until the next UpdateHotpSecret resets them. Nothing happens if no secret is stored.
    /// </summary>
    public async Task DeleteHotpSecret(VscAuthCredentialsModel credentialsModel)
    {
        if (credentialsModel == null)
            throw new ArgumentNullException(nameof(credentialsModel));

        var credentials = await _dbContext.VscWsCredentials.FindAsync(credentialsModel.Id);
        if (credentials != null && credentials.HotpSecret != null)
        {
            credentials.HotpSecret = null;
            credentials.HasOfflinePassword = false;

            await _dbContext.SaveChangesAsync();

            credentialsModel.HasOfflinePassword = false;

            _logger.LogInformation("Deleted HOTP secret for VSC credentials (ID: {id})", credentialsModel.Id);
        }
    }

    /// <summary>
    /// Returns an empty string when the id is unknown or no secret is stored. With HotpMaxCounts
    /// 10, the calls use counters 0 through 9, and the eleventh call throws
    /// AllOfflinePasswordsIsUsedException.
    /// </summary>
    public async Task<string> GetOfflinePasswordAsync(VscAuthCredentialsModel vscAuthCredentialsModel)
    {
        var credentials = await _dbContext.VscWsCredentials.FindAsync(vscAuthCredentialsModel.Id);
        if (credentials != null && credentials.HotpSecret != null)
        {
            // The check comes before generation, so a password is never produced for a counter at
            // or beyond the limit. After UpdateHotpSecret with maxCounts 0, the first call throws.
            if (credentials.Counter >= credentials.HotpMaxCounts)
                throw new AllOfflinePasswordsIsUsedException();

            // Decrypt HOTP secret
            byte[] hotpSecretBytes = Convert.FromBase64String(credentials.HotpSecret);
            byte[] decryptedSecret = CryptoHelper.Decrypt(hotpSecretBytes);

            // Uses the counter before it is incremented, so the first password after
            // UpdateHotpSecret is built from counter 0.
            string offlinePassword = GetOfflinePassword(credentials.OfflineId, decryptedSecret,
                                                       credentials.OtpCodeLength, credentials.Counter);

            // Increment counter
            credentials.Counter++;
            vscAuthCredentialsModel.Counter = credentials.Counter;

            // The incremented counter is saved before returning, so a later call never reuses the
            // same counter. If the save throws, no password is returned.
            await _dbContext.SaveChangesAsync();

            _logger.LogInformation("Generated offline password for VSC credentials (ID: {id})", vscAuthCredentialsModel.Id);

            return offlinePassword;
        }
        return string.Empty;
    }

    /// <summary>
    /// Only the first account with this WorkstationId is checked; when no such account exists, the
    /// credentials count as unique.
    /// </summary>
    public async Task<bool> AreCredentialsUnique(string username, string domain, string workstationId, string serverUrl)
    {
        // Normalizes the domain the same way CreateAndSaveVscCredentialsAsync stores it. Domain ""
        // becomes null and matches rows saved with a null Domain, which an equality test against
        // "" would miss.
        domain = string.IsNullOrWhiteSpace(domain) ? null : domain;
        // Check if account already exists
        var workstationAccount = await _dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

        if (workstationAccount != null)
        {
            var credIds = workstationAccount.VscWsCredentialsIds;
            var existingCredentials = await _dbContext.VscWsCredentials
                .Where(c => credIds.Contains(c.Id) &&
                           c.Login == username &&
                           c.Domain == domain &&
                           c.ServerUrl == serverUrl)
                .AnyAsync();

            return !existingCredentials;
        }

        return true;
    }

    /// <summary>
    /// Same check as AreCredentialsUnique with the domain left out, so one login on the same server
    /// and workstation conflicts whatever its domain.
    /// </summary>
    public async Task<bool> AreCredentialsUniqueEntraId(string username, string workstationId, string serverUrl)
    {
        // Check if account already exists
        var workstationAccount = await _dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

        if (workstationAccount != null)
        {
            var credIds = workstationAccount.VscWsCredentialsIds;
            var existingCredentials = await _dbContext.VscWsCredentials
                .Where(c => credIds.Contains(c.Id) &&
                           c.Login == username &&
                           c.ServerUrl == serverUrl)
                .AnyAsync();

            return !existingCredentials;
        }

        return true;
    }

    /// <summary>
    /// Uses the same filter as AreCredentialsUnique and maps the first match like
    /// GetAllVscCredentialsAsync. WorkstationId and DesktopName come from the account found.
    /// Returns null when there is no account or no match.
    /// </summary>
    public async Task<VscAuthCredentialsModel?> GetVscCredentials(string username, string domain, string workstationId, string serverUrl)
    {
        domain = string.IsNullOrWhiteSpace(domain) ? null : domain;
        var workstationAccount = await _dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

        if (workstationAccount != null)
        {
            var credIds = workstationAccount.VscWsCredentialsIds;
            var credentials = await _dbContext.VscWsCredentials
                .Where(c => credIds.Contains(c.Id) &&
                           c.Login == username &&
                           c.Domain == domain &&
                           c.ServerUrl == serverUrl)
                .FirstOrDefaultAsync();

            if (credentials != null)
            {
                return new VscAuthCredentialsModel
                {
                    Id = credentials.Id,
                    WorkstationId = workstationAccount.WorkstationId,
                    DesktopName = workstationAccount.DesktopName,
                    UserName = credentials.Login,
                    VscName = credentials.VscName,
                    Domain = credentials.Domain ?? string.Empty,
                    FullDomain = credentials.FullDomain ?? string.Empty,
                    CreatedDateTime = credentials.CreatedDateTime,
                    LastLogonTime = credentials.LastLogonTime ?? DateTime.MinValue,
                    LastModifiedPasswordDateTime = credentials.CreatedDateTime,
                    OfflineId = credentials.OfflineId,
                    Counter = credentials.Counter,
                    HotpMaxCounts = credentials.HotpMaxCounts,
                    OtpCodeLength = credentials.OtpCodeLength,
                    HasOfflinePassword = credentials.HasOfflinePassword,
                    ServerUrl = credentials.ServerUrl,
                    IsCloudServer = credentials.IsCloudServer,
                    SSOAccountId = credentials.V4SSOAccountId ?? credentials.V3SSOAccountId ?? string.Empty,
                    IsRoamingAccount = false
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the password as an optional offlineId prefix, then the HOTP code for this counter,
    /// then the value HideCounter derives from that code and counter. With offlineId 'B' and code
    /// "123456", the result is "B123456" followed by that value.
    /// </summary>
    private string GetOfflinePassword(char offlineId, byte[] hotpSecret, byte otpCodeLength, uint counter)
    {
        var hotp = new Hotp(hotpSecret, otpCodeLength);

        string code = hotp.GenerateCode(counter);
        string rawCounter = HotpCounterConverter.HideCounter(code, counter);

        StringBuilder sb = new StringBuilder();

        // Only 'A' adds no prefix; every other character is prepended.
        if (offlineId != 'A')
            sb.Append(offlineId);

        sb.Append(code);
        sb.Append(rawCounter);

        return sb.ToString();
    }
}
