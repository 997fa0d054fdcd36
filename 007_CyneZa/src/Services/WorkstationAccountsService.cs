/*
 * Keeps workstation accounts in the database and ties each one to password-based and VSC
 * credentials, which are kept as lists of credential ids on each WorkstationAccount row. Read
 * methods load the rows, then resolve each stored id through the two credential services, so an id
 * that no longer resolves is dropped rather than reported. Write methods each open their own
 * DbContext from the factory, change tracked rows and save once. MigrateToDatabaseAsync is the
 * only code that reads the file managers. It copies file-stored accounts into database credentials
 * and workstation rows, then clears the files only after the database save has succeeded.
 */
using System.Linq;
using CyneZa.DAL.Interfaces;
using Microsoft.EntityFrameworkCore;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services;

public class WorkstationAccountsService : IWorkstationAccountsService
{
    private readonly IPasswordBasedWsCredentialsService _passwordBasedWsCredentialsService;
    private readonly IVscWsCredentialsService _vscWsCredentialsService;
    /// <summary>
    /// Used only by MigrateToDatabaseAsync, which reads these file records and then clears them
    /// with RemoveAll.
    /// </summary>
    private readonly IFileManager<DAL.Entities.Account> _accountFileManager;
    private readonly IFileManager<DAL.Entities.VscAuthCredentials> _vscFileManager;
    /// <summary>
    /// Every method creates and disposes its own context, so no tracked entity is shared between
    /// calls, and each method saves only its own changes.
    /// </summary>
    private readonly IDbContextFactory<Infrastructure.Data.ApplicationContext> _dbContextFactory;
    private readonly ILogger<WorkstationAccountsService> _logger;

    public WorkstationAccountsService(
        IPasswordBasedWsCredentialsService passwordBasedWsCredentialsService,
        IVscWsCredentialsService vscWsCredentialsService,
        IFileManager<DAL.Entities.Account> accountFileManager,
        IFileManager<DAL.Entities.VscAuthCredentials> vscFileManager,
        IDbContextFactory<Infrastructure.Data.ApplicationContext> dbContextFactory,
        ILogger<WorkstationAccountsService> logger)
    {
        _passwordBasedWsCredentialsService = passwordBasedWsCredentialsService;
        _vscWsCredentialsService = vscWsCredentialsService;
        _accountFileManager = accountFileManager;
        _vscFileManager = vscFileManager;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    /// <summary>
    /// Get all workstation accounts
    /// </summary>
    public async Task<List<WorkstationAccountModel>> GetAllWorkstationAccounts()
    {
        // Rows are read untracked because this method only projects them into models and never
        // saves.
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        
        var storedAccounts = await dbContext.WorkstationAccounts.AsNoTracking().ToListAsync();
        
        var allAccounts = new List<WorkstationAccountModel>();

        // Each stored row becomes one model, so two rows with the same WorkstationId produce two
        // separate entries in the result.
        foreach (var account in storedAccounts)
        {
            var workstationModel = new WorkstationAccountModel
            {
                Id = account.Id,
                WorkstationId = account.WorkstationId,
                DesktopName = account.DesktopName,
                CreatedDateTime = account.CreatedDateTime,
                BleDeviceId = account.BleDeviceId,
                AssignedCredentials = new List<WsBaseCredentialsModel>()
            };

            // Assign password-based credentials
            var assignedCredentials = new List<WsBaseCredentialsModel>();
            // Ids are resolved one at a time through the services; an id whose lookup returns null
            // is left out without a log entry.
            foreach (var credentialId in account.PasswordBasedWsCredentialsIds)
            {
                var credential = await _passwordBasedWsCredentialsService.GetCredentialsByIdAsync(credentialId);
                if (credential != null)
                {
                    assignedCredentials.Add(credential);
                }
            }

            // Assign VSC credentials
            foreach (var credentialId in account.VscWsCredentialsIds)
            {
                var credential = await _vscWsCredentialsService.GetCredentialsByIdAsync(credentialId);
                if (credential != null)
                {
                    assignedCredentials.Add(credential);
                }
            }

            // Both kinds of credential are merged into one list sorted newest first, so a VSC
            // credential created after a password credential comes before it regardless of which
            // loop added it.
            workstationModel.AssignedCredentials = assignedCredentials
                .OrderByDescending(c => c.CreatedDateTime)
                .ToList();

            allAccounts.Add(workstationModel);
        }

        return allAccounts;
    }

    /// <summary>
    /// Get all shared credentials (templates available for assignment). Optionally filter by serverUrl.
    /// </summary>
    public async Task<List<WsBaseCredentialsModel>> GetAllSharedCredentials(string serverUrl = null)
    {
        try
        {
            // GetAllCredentials puts password-based credentials first and VSC credentials second,
            // and the de-duplication below relies on that order.
            var allCredentials = await GetAllCredentials();
            var sharedCredentials = allCredentials
                .Where(c => c.IsSharedCredentials)
                .ToList();

            if (!string.IsNullOrEmpty(serverUrl))
            {
                // The server match ignores case, and credentials with an empty ServerUrl never
                // match a non-empty filter.
                sharedCredentials = sharedCredentials
                    .Where(c => !string.IsNullOrEmpty(c.ServerUrl) && c.ServerUrl.Equals(serverUrl, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            // When a password-based and a VSC credential share an Id (compared without case), only
            // the first one is kept, which is the password-based one. For example, ids "Abc" and
            // "abc" collapse to a single entry.
            var uniqueCredentials = sharedCredentials
                .GroupBy(c => c.Id, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

            _logger.LogInformation($"Found {uniqueCredentials.Count} shared credentials{(string.IsNullOrEmpty(serverUrl) ? "" : $" for server {serverUrl}")}");
            return uniqueCredentials;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting all shared credentials");
            // Any failure is logged and turned into an empty list, so callers cannot tell an error
            // from having no shared credentials.
            return new List<WsBaseCredentialsModel>();
        }
    }

    /// <summary>
    /// Returns cloud password credentials (<see cref="PasswordBasedWsCredentialsModel" /> with
    /// <see cref="PasswordBasedWsCredentialsModel.IsCloudServer" /> true and
    /// <see cref="WsBaseCredentialsModel.IsSharedCredentials" /> false) that are not linked to any workstation,
    /// so they can be added to an unassigned workstation row. Optionally filter by <paramref name="serverUrl" />.
    /// </summary>
    /// <param name="serverUrl">Optional server URL filter; pass <c>null</c> or empty string to return all.</param>
    public async Task<List<WsBaseCredentialsModel>> GetAvailableUnassignedCredentials(string serverUrl = null)
    {
        try
        {
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            var workstations = await dbContext.WorkstationAccounts.AsNoTracking().ToListAsync();

            // Only password-based ids count as assigned here, because the candidates below come
            // only from the password-based service. Comparison ignores case, so "ID1" on a
            // workstation also excludes a credential with Id "id1".
            var assignedIds = new HashSet<string>(
                workstations.SelectMany(w => w.PasswordBasedWsCredentialsIds),
                StringComparer.OrdinalIgnoreCase);

            var passwordBased = await _passwordBasedWsCredentialsService.GetAllAccountsAsync();
            // A candidate must be cloud-hosted, not shared, and linked to no workstation row at
            // all; the Cast only widens the list type to the base model.
            var candidates = passwordBased
                .Where(c => c.IsCloudServer
                            && !c.IsSharedCredentials
                            && !assignedIds.Contains(c.Id))
                .Cast<WsBaseCredentialsModel>()
                .ToList();

            if (!string.IsNullOrEmpty(serverUrl))
            {
                candidates = candidates
                    .Where(c => !string.IsNullOrEmpty(c.ServerUrl) && c.ServerUrl.Equals(serverUrl, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            _logger.LogInformation($"Found {candidates.Count} available unassigned credential(s){(string.IsNullOrEmpty(serverUrl) ? "" : $" for server {serverUrl}")}");
            return candidates;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting available unassigned credentials");
            return new List<WsBaseCredentialsModel>();
        }
    }

    /// <summary>
    /// Get workstation by ID
    /// </summary>
    public async Task<WorkstationAccountModel> GetWorkstationByIdAsync(string id)
    {
        // FindAsync looks the row up by its primary key value, unlike
        // AssignCredentialToWorkstation, which matches on WorkstationId.
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        
        var workstation = await dbContext.WorkstationAccounts
            .FindAsync(id);

        // A missing row gives null rather than an exception, so callers must check the result.
        if (workstation == null)
            return null;

        var workstationModel = new WorkstationAccountModel
        {
            Id = workstation.Id,
            WorkstationId = workstation.WorkstationId,
            DesktopName = workstation.DesktopName,
            CreatedDateTime = workstation.CreatedDateTime,
            BleDeviceId = workstation.BleDeviceId,
            AssignedCredentials = new List<WsBaseCredentialsModel>()
        };

        // Credentials are resolved and ordered the same way as in GetAllWorkstationAccounts:
        // unresolvable ids are skipped and the rest are sorted newest first.
        var assignedCredentials = new List<WsBaseCredentialsModel>();
        foreach (var credentialId in workstation.PasswordBasedWsCredentialsIds)
        {
            var credential = await _passwordBasedWsCredentialsService.GetCredentialsByIdAsync(credentialId);
            if (credential != null)
            {
                assignedCredentials.Add(credential);
            }
        }

        foreach (var credentialId in workstation.VscWsCredentialsIds)
        {
            var credential = await _vscWsCredentialsService.GetCredentialsByIdAsync(credentialId);
            if (credential != null)
            {
                assignedCredentials.Add(credential);
            }
        }

        workstationModel.AssignedCredentials = assignedCredentials
            .OrderByDescending(c => c.CreatedDateTime)
            .ToList();

        return workstationModel;
    }

    /// <summary>
    /// Latest non-null <c>BleDeviceId</c> on <c>WorkstationAccount</c> rows for this client (any row, including metadata-only).
    /// Does not require credentials.
    /// </summary>
    public async Task<Guid?> GetBleDeviceIdForWorkstationAsync(string workstationId)
    {
        // A null or empty id returns null without touching the database, the same result as a
        // workstation that has no BleDeviceId.
        if (string.IsNullOrEmpty(workstationId)) return null;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // Rows without a BleDeviceId are filtered out before ordering, so the newest row that has
        // a value wins. For example, rows from days 1 and 3 with ids A and B and a day-5 row with
        // null give B.
        return await dbContext.WorkstationAccounts
            .AsNoTracking()
            .Where(w => w.WorkstationId == workstationId && w.BleDeviceId != null)
            .OrderByDescending(w => w.CreatedDateTime)
            .Select(w => w.BleDeviceId)
            .FirstOrDefaultAsync();
    }

    /// <inheritdoc />
    public async Task SetBleDeviceIdForWorkstationAsync(string workstationId, Guid bleDeviceId)
    {
        // A null or empty workstation id is ignored and nothing is written.
        if (string.IsNullOrEmpty(workstationId)) return;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // These rows are tracked, unlike the read paths, because they are changed and saved below.
        var rows = await dbContext.WorkstationAccounts
            .Where(w => w.WorkstationId == workstationId)
            .ToListAsync();

        // Every row for the workstation gets the same id, so GetBleDeviceIdForWorkstationAsync
        // returns it whichever row is newest.
        foreach (var row in rows)
            row.BleDeviceId = bleDeviceId;

        // The save and the log are skipped when no row matches; this method never creates a row.
        if (rows.Count > 0)
        {
            await dbContext.SaveChangesAsync();
            _logger.LogDebug("Updated BleDeviceId on {Count} workstation row(s) for WorkstationId {WorkstationId}",
                rows.Count, workstationId);
        }
    }

    /// <summary>
    /// Migrate workstation accounts from file storage to database
    /// </summary>
    public async Task<int> MigrateToDatabaseAsync()
    {
        try
        {
            // A single context collects every insert and merge below, so the one SaveChangesAsync
            // at the end commits all of them or none of them.
            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
            _logger.LogInformation("Starting workstation accounts migration from file to database");

            var passwordBasedAccounts = await _accountFileManager.GetAllAsync();
            var vscAccounts = await _vscFileManager.GetAllAsync();

            // When both sources are null or empty, the method returns 0 and leaves the file
            // storage untouched.
            if ((passwordBasedAccounts == null || passwordBasedAccounts.Count == 0) &&
                (vscAccounts == null || vscAccounts.Count == 0))
            {
                _logger.LogInformation("No workstation accounts found in file storage");
                return 0;
            }

            var migratedCredentialsCount = 0;
            var migratedWorkstationsCount = 0;

            // Ids already in the database are loaded first so that running the migration again
            // skips credentials copied by an earlier run instead of adding them twice.
            var existingPasswordCredIds = await dbContext.PasswordBasedWsCredentials
                .Select(c => c.Id)
                .ToListAsync();

            var existingVscCredIds = await dbContext.VscWsCredentials
                .Select(c => c.Id)
                .ToListAsync();

            // These two id lists are used only to warn about SSO ids that match nothing; the
            // credential is migrated either way.
            var valvavanSSOAccountIds = await dbContext.ValvavanSSOAccounts
                .Select(a => a.Id)
                .ToListAsync();

            var fido2CredentialIds = await dbContext.Fido2Credentials
                .Select(c => c.Id)
                .ToListAsync();

            // Maps each WorkstationId to the one new row that gathers all file credentials naming
            // that workstation, across both loops.
            var workstationDict = new Dictionary<string, Infrastructure.Entities.WorkstationAccount>();

            if (passwordBasedAccounts != null)
            {
                foreach (var fileAccount in passwordBasedAccounts)
                {
                    if (existingPasswordCredIds.Contains(fileAccount.Id))
                        continue;

                    // A blank SSO id is stored as null, so a whitespace-only value never becomes a
                    // link.
                    var ssoAccountId = string.IsNullOrWhiteSpace(fileAccount.SSOAccountId) ? null : fileAccount.SSOAccountId;

                    if (ssoAccountId != null &&
                        !valvavanSSOAccountIds.Contains(ssoAccountId) &&
                        !fido2CredentialIds.Contains(ssoAccountId))
                    {
                        _logger.LogWarning("SSOAccountId " + ssoAccountId + " not found in ValvavanSSOAccounts or Fido2Credentials for PasswordBasedAccount " + fileAccount.Id);
                    }

                    // Cloud accounts put the SSO id in V4SSOAccountId and other accounts put it in
                    // V3SSOAccountId, so at most one of the two is set. For example, IsCloudServer
                    // true with id "x" gives V3 null and V4 "x".
                    var newPasswordCredentials = new Infrastructure.Entities.PasswordBasedWsCredentials
                    {
                        Id = fileAccount.Id,
                        V3SSOAccountId = fileAccount.IsCloudServer ? null : ssoAccountId,
                        V4SSOAccountId = fileAccount.IsCloudServer ? ssoAccountId : null,
                        Login = fileAccount.Login,
                        ServerUrl = fileAccount.ServerUrl,
                        CreatedDateTime = fileAccount.CreatedDateTime,
                        Password = fileAccount.Password,
                        Domain = ExtractDomain(fileAccount.Login, fileAccount.Type),
                        Type = (int)fileAccount.Type,
                        IsCloudServer = fileAccount.IsCloudServer,
                        LastModifiedPasswordDateTime = fileAccount.LastModifiedPasswordDateTime
                    };

                    await dbContext.PasswordBasedWsCredentials.AddAsync(newPasswordCredentials);
                    migratedCredentialsCount++;

                    // A credential with no WorkstationId is still migrated but is not linked to
                    // any workstation row.
                    if (!string.IsNullOrWhiteSpace(fileAccount.WorkstationId))
                    {
                        if (!workstationDict.ContainsKey(fileAccount.WorkstationId))
                        {
                            // The first credential seen for a workstation sets that row's
                            // DesktopName and CreatedDateTime; later credentials for the same
                            // workstation only add their ids.
                            workstationDict[fileAccount.WorkstationId] = new Infrastructure.Entities.WorkstationAccount
                            {
                                Id = Guid.NewGuid().ToString(),
                                WorkstationId = fileAccount.WorkstationId,
                                DesktopName = fileAccount.DesktopName ?? string.Empty,
                                CreatedDateTime = fileAccount.CreatedDateTime,
                                PasswordBasedWsCredentialsIds = new List<string>(),
                                VscWsCredentialsIds = new List<string>()
                            };
                        }

                        workstationDict[fileAccount.WorkstationId].PasswordBasedWsCredentialsIds.Add(fileAccount.Id);
                    }
                }
            }

            if (vscAccounts != null)
            {
                foreach (var fileVsc in vscAccounts)
                {
                    if (existingVscCredIds.Contains(fileVsc.Id))
                        continue;

                    var ssoAccountId = string.IsNullOrWhiteSpace(fileVsc.SSOAccountId) ? null : fileVsc.SSOAccountId;

                    if (ssoAccountId != null &&
                        !valvavanSSOAccountIds.Contains(ssoAccountId) &&
                        !fido2CredentialIds.Contains(ssoAccountId))
                    {
                        _logger.LogWarning("SSOAccountId " + ssoAccountId + " not found in ValvavanSSOAccounts or Fido2Credentials for VscAccount " + fileVsc.Id);
                    }

                    // VSC fields are normalised on the way in: blank Pin, FullDomain and Domain
                    // become null, and a LastLogonDateTime of DateTime.MinValue becomes a null
                    // LastLogonTime.
                    var newVscCredentials = new Infrastructure.Entities.VscWsCredentials
                    {
                        Id = fileVsc.Id,
                        V3SSOAccountId = fileVsc.IsCloudServer ? null : ssoAccountId,
                        V4SSOAccountId = fileVsc.IsCloudServer ? ssoAccountId : null,
                        Login = fileVsc.UserName,
                        ServerUrl = fileVsc.ServerUrl,
                        CreatedDateTime = fileVsc.CreatedDateTime,
                        VscName = fileVsc.VscName,
                        OtpCodeLength = fileVsc.OtpCodeLength,
                        HotpMaxCounts = fileVsc.HotpMaxCounts,
                        Pin = string.IsNullOrWhiteSpace(fileVsc.Pin) ? null : fileVsc.Pin,
                        Counter = fileVsc.Counter,
                        HasOfflinePassword = fileVsc.HotpSecret != null && fileVsc.HotpSecret.Length > 0,
                        OfflineId = fileVsc.OfflineId,
                        LastLogonTime = fileVsc.LastLogonDateTime != DateTime.MinValue
                            ? fileVsc.LastLogonDateTime
                            : null,
                        FullDomain = string.IsNullOrWhiteSpace(fileVsc.FullDomain) ? null : fileVsc.FullDomain,
                        Domain = string.IsNullOrWhiteSpace(fileVsc.Domain) ? null : fileVsc.Domain,
                        IsCloudServer = fileVsc.IsCloudServer,
                        HotpSecret = fileVsc.HotpSecret != null && fileVsc.HotpSecret.Length > 0
                            ? Convert.ToBase64String(fileVsc.HotpSecret)
                            : null
                    };

                    await dbContext.VscWsCredentials.AddAsync(newVscCredentials);
                    migratedCredentialsCount++;

                    if (!string.IsNullOrWhiteSpace(fileVsc.WorkstationId))
                    {
                        if (!workstationDict.ContainsKey(fileVsc.WorkstationId))
                        {
                            workstationDict[fileVsc.WorkstationId] = new Infrastructure.Entities.WorkstationAccount
                            {
                                Id = Guid.NewGuid().ToString(),
                                WorkstationId = fileVsc.WorkstationId,
                                DesktopName = fileVsc.DesktopName ?? string.Empty,
                                CreatedDateTime = fileVsc.CreatedDateTime,
                                PasswordBasedWsCredentialsIds = new List<string>(),
                                VscWsCredentialsIds = new List<string>()
                            };
                        }

                        workstationDict[fileVsc.WorkstationId].VscWsCredentialsIds.Add(fileVsc.Id);
                    }
                }

            }

            // Existing rows are loaded tracked so that the merges below are saved. When several
            // rows share a WorkstationId, only the first one receives the merged ids.
            var existingWorkstations = await dbContext.WorkstationAccounts.ToListAsync();
            var existingWorkstationDict = existingWorkstations
                .GroupBy(w => w.WorkstationId)
                .ToDictionary(g => g.Key, g => g.First());

            // Example: two password accounts and one VSC account name workstation "WS1". If no row
            // has "WS1", one new row is added with 2 password ids and 1 VSC id, and the
            // workstation count rises by 1. If a row with "WS1" already exists, the ids are
            // appended to it where missing and the count does not change.
            foreach (var kvp in workstationDict)
            {
                if (existingWorkstationDict.ContainsKey(kvp.Key))
                {
                    var existingWorkstation = existingWorkstationDict[kvp.Key];
                    foreach (var credId in kvp.Value.PasswordBasedWsCredentialsIds)
                    {
                        if (!existingWorkstation.PasswordBasedWsCredentialsIds.Contains(credId))
                            existingWorkstation.PasswordBasedWsCredentialsIds.Add(credId);
                    }

                    foreach (var credId in kvp.Value.VscWsCredentialsIds)
                    {
                        if (!existingWorkstation.VscWsCredentialsIds.Contains(credId))
                            existingWorkstation.VscWsCredentialsIds.Add(credId);
                    }

                    _logger.LogInformation("Merged credentials into existing WorkstationAccount: " + kvp.Key);
                }
                else
                {
                    await dbContext.WorkstationAccounts.AddAsync(kvp.Value);
                    migratedWorkstationsCount++;
                    _logger.LogInformation("Created new WorkstationAccount: " + kvp.Key);
                }
            }

            await dbContext.SaveChangesAsync();

            // Files are cleared only after the save succeeds. If the save throws, the catch below
            // rethrows and the file data stays in place for another attempt.
            if (passwordBasedAccounts != null)
                _accountFileManager.RemoveAll();
            if (vscAccounts != null)
                _vscFileManager.RemoveAll();

            _logger.LogInformation($"Successfully migrated {migratedCredentialsCount} credentials and {migratedWorkstationsCount} workstations from file to database");
            // The result adds credentials and newly created workstations together. For the "WS1"
            // example with no existing row, 3 credentials plus 1 workstation gives 4.
            return migratedCredentialsCount + migratedWorkstationsCount;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error during workstation accounts migration from file to database");
            // The exception is rethrown after logging, unlike the read methods, so the caller sees
            // the migration fail.
            throw;
        }
    }

    /// <summary>
    /// Get all credentials (password-based and VSC)
    /// </summary>
    public async Task<List<WsBaseCredentialsModel>> GetAllCredentials()
    {
        var allCredentials = new List<WsBaseCredentialsModel>();

        var passwordBasedWsCredentials = await _passwordBasedWsCredentialsService.GetAllAccountsAsync();
        var vscWsCredentials = await _vscWsCredentialsService.GetAllVscCredentialsAsync();

        // Password-based credentials are added before VSC ones; GetAllSharedCredentials keeps the
        // first of any duplicate ids and depends on this order.
        allCredentials.AddRange(passwordBasedWsCredentials);
        allCredentials.AddRange(vscWsCredentials);

        return allCredentials;
    }

    /// <summary>
    /// Unassign credential from workstation
    /// </summary>
    public async Task UnassignCredential(string workstationId, string credentialId)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        
        // Here the parameter is matched against the row Id, whereas AssignCredentialToWorkstation
        // matches its parameter against WorkstationId.
        var workstation = await dbContext.WorkstationAccounts
            .FirstOrDefaultAsync(w => w.Id == workstationId);

        if (workstation != null)
        {
            if (workstation.PasswordBasedWsCredentialsIds.Count > 0)
            {
                workstation.PasswordBasedWsCredentialsIds.Remove(credentialId);
            }

            // The id is removed from both lists, so the caller does not need to say which kind of
            // credential it is. Removing an id that is not present changes nothing.
            workstation.VscWsCredentialsIds.Remove(credentialId);

            // A row left with no credentials of either kind is deleted, so unassigning the last
            // credential also deletes the workstation row.
            if (workstation.PasswordBasedWsCredentialsIds.Count == 0 && workstation.VscWsCredentialsIds.Count == 0)
            {
                dbContext.WorkstationAccounts.Remove(workstation);
            }

            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Assign credential to workstation (by workstation ID, not row ID)
    /// </summary>
    public async Task<bool> AssignCredentialToWorkstation(string workstationId, string workstationName, string credentialId)
    {
        try
        {
            // Empty ids are rejected before a context is opened, so nothing is created for them.
            if (string.IsNullOrEmpty(workstationId) || string.IsNullOrEmpty(credentialId))
            {
                _logger.LogWarning("Cannot assign credential: workstationId or credentialId is empty");
                return false;
            }

            await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

            var workstation = await dbContext.WorkstationAccounts
                .FirstOrDefaultAsync(w => w.WorkstationId == workstationId);

            // A new row is only added to the context here and is saved together with the first
            // assignment. If the credential is then not found, the method returns false without
            // saving, and the new row is discarded with the context.
            if (workstation == null)
            {
                // Create new workstation account if it doesn't exist
                workstation = new Infrastructure.Entities.WorkstationAccount
                {
                    Id = Guid.NewGuid().ToString(),
                    WorkstationId = workstationId,
                    DesktopName = workstationName ?? "Unknown PC",
                    CreatedDateTime = DateTime.UtcNow,
                    PasswordBasedWsCredentialsIds = new List<string>(),
                    VscWsCredentialsIds = new List<string>()
                };

                await dbContext.WorkstationAccounts.AddAsync(workstation);
                _logger.LogInformation($"Created new workstation: {workstationId}");
            }

            // The password-based service is asked first, so an id known to both services is
            // assigned as a password-based credential.
            var passwordCredential = await _passwordBasedWsCredentialsService.GetCredentialsByIdAsync(credentialId);
            if (passwordCredential != null)
            {
                if (!workstation.PasswordBasedWsCredentialsIds.Contains(credentialId))
                {
                    workstation.PasswordBasedWsCredentialsIds.Add(credentialId);
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation($"Assigned password-based credential {credentialId} to workstation {workstationId}");
                    return true;
                }

                _logger.LogInformation($"Credential {credentialId} already assigned to workstation {workstationId}");
                // A credential that is already linked still returns true, so repeated calls give
                // the same result and write nothing.
                return true;
            }

            var vscCredential = await _vscWsCredentialsService.GetCredentialsByIdAsync(credentialId);
            if (vscCredential != null)
            {
                if (!workstation.VscWsCredentialsIds.Contains(credentialId))
                {
                    workstation.VscWsCredentialsIds.Add(credentialId);
                    await dbContext.SaveChangesAsync();
                    _logger.LogInformation($"Assigned VSC credential {credentialId} to workstation {workstationId}");
                    return true;
                }

                _logger.LogInformation($"VSC credential {credentialId} already assigned to workstation {workstationId}");
                return true;
            }

            _logger.LogWarning($"Credential {credentialId} not found in either password-based or VSC credentials");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error assigning credential {credentialId} to workstation {workstationId}");
            // Errors are logged and reported as false rather than thrown.
            return false;
        }
    }

    /// <summary>
    /// Extract domain from login based on account type
    /// </summary>
    private string ExtractDomain(string login, AccountType accountType)
    {
        // Only Domain-type logins that contain a backslash yield a domain, taken from the text
        // before the first backslash. For example, "CORP\\alice" gives "CORP", while "alice" or
        // any other account type gives null.
        if (accountType == AccountType.Domain && login.Contains('\\'))
        {
            var parts = login.Split('\\');
            return parts.Length > 0 ? parts[0] : null;
        }

        return null;
    }

    /// <summary>
    /// Clear v3 or v4 SSO link from a credential (used when link fails)
    /// </summary>
    public async Task ClearSSOAccountLinkAsync(string credentialId, bool isPasswordBased, bool clearV3)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // The flag chooses which table is searched, so an id from the other table is not found and
        // nothing is cleared.
        if (isPasswordBased)
        {
            var credential = await dbContext.PasswordBasedWsCredentials.FindAsync(credentialId);
            if (credential != null)
            {
                // Only one link is cleared per call: clearV3 true clears V3SSOAccountId, false
                // clears V4SSOAccountId, and the other link is kept.
                if (clearV3) credential.V3SSOAccountId = null;
                else credential.V4SSOAccountId = null;
            }
        }
        else
        {
            var vscCredential = await dbContext.VscWsCredentials.FindAsync(credentialId);
            if (vscCredential != null)
            {
                if (clearV3) vscCredential.V3SSOAccountId = null;
                else vscCredential.V4SSOAccountId = null;
            }
        }

        // The save and the log run even when no credential was found, in which case nothing is
        // written.
        await dbContext.SaveChangesAsync();
        _logger.LogInformation("Cleared {Link} link from credential {Id}", clearV3 ? "V3" : "V4", credentialId);
    }

    /// <summary>
    /// Add v4 link to all workstation credentials that have a v3 link to the given v3 account ID.
    /// </summary>
    public async Task<int> AddV4LinkToWorkstationCredentialsAsync(string oldV3AccountId, string newV4CredentialId)
    {
        if (string.IsNullOrEmpty(oldV3AccountId) || string.IsNullOrEmpty(newV4CredentialId))
            return 0;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

        // Both tables are searched for the same V3 account id, so a single call can update VSC and
        // password-based credentials together.
        var vscCreds = await dbContext.VscWsCredentials
            .Where(c => c.V3SSOAccountId == oldV3AccountId)
            .ToListAsync();

        var pwCreds = await dbContext.PasswordBasedWsCredentials
            .Where(c => c.V3SSOAccountId == oldV3AccountId)
            .ToListAsync();

        // The V3 link is kept and a V4 link is added beside it, and the credential is marked
        // cloud-hosted. For example, two VSC and one password credential linked to "old" all
        // receive newV4CredentialId and 3 is returned.
        foreach (var c in vscCreds)
        {
            c.V4SSOAccountId = newV4CredentialId;
            c.IsCloudServer = true;
        }
        foreach (var c in pwCreds)
        {
            c.V4SSOAccountId = newV4CredentialId;
            c.IsCloudServer = true;
        }

        var total = vscCreds.Count + pwCreds.Count;
        // Saving and logging are skipped when nothing matched, and the count returned is 0.
        if (total > 0)
        {
            await dbContext.SaveChangesAsync();
            _logger.LogInformation("Added v4 link to {Count} workstation credential(s) from v3 account {OldId} to v4 credential {NewId}",
                total, oldV3AccountId, newV4CredentialId);
        }

        return total;
    }
}
