/*
 * Manages stored OTP accounts in the database: creating them with an encrypted secret, listing and
 * fetching them as OtpEntryModel objects, renaming, deleting, and producing the current code for
 * one. Code generation passes the model's decrypted secret and settings to the code provider
 * service. MigrateToDatabaseAsync copies entries from the file store into the database, skipping
 * IDs already present, and then clears the file store. Each database method opens and disposes its
 * own context from the factory.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace CyneZa.Services
{
  class OtpEntriesService : IOtpEntriesService
  {
    private readonly IOtpCodeProviderService _otpProviderService;
    /// <summary>
    /// Source store read only by MigrateToDatabaseAsync.
    /// </summary>
    private readonly IFileManager<OtpEntry> _fileManager;
    private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
    private readonly ILogger<OtpEntriesService> _log;

    public OtpEntriesService(IOtpCodeProviderService otpProviderService, 
      IFileManager<OtpEntry> fileManager, 
      IDbContextFactory<ApplicationContext> dbContextFactory,
      ILogger<OtpEntriesService> log)
    {
      _otpProviderService = otpProviderService;
      _fileManager = fileManager;
      _dbContextFactory = dbContextFactory;
      _log = log;
    }

    /// <summary>
    /// The new entry gets a fresh GUID string as its ID, a blank issuer becomes null, and the
    /// account name is stored untrimmed, unlike in Update.
    /// </summary>
    public async Task Create(OtpParameters otpParameters)
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();
      try
      {
        // HashAlgorithm is stored as the integer value of its enum.
        var entry = new Infrastructure.Entities.OtpEntry
        {
          Id = Guid.NewGuid().ToString(),
          AccountName = otpParameters.AccountName,
          Issuer = string.IsNullOrWhiteSpace(otpParameters.Issuer) ? null : otpParameters.Issuer,
          Digits = otpParameters.Digits,
          Period = otpParameters.Period,
          HashAlgorithm = (int)otpParameters.HashAlgorithm,
          CreationDateTime = DateTime.UtcNow
        };

        // Encrypt secret
        try
        {
          entry.Secret = CryptoHelper.Encrypt(otpParameters.Secret);
        }
        catch (CryptographicException e)
        {
          // Only encryption failures are caught; they are logged and replaced by a generic
          // exception without the original as inner exception, so the details appear only in the
          // log.
          _log.LogError(e, "Failed to encrypt OTP secret");
          throw new Exception("Can't write data");
        }

        // The entry is added only after encryption succeeded, so no row reaches the database
        // without its Secret set.
        await dbContext.OtpEntries.AddAsync(entry);
        await dbContext.SaveChangesAsync();

        _log.LogInformation($"Created OTP entry: {entry.Issuer ?? "(no issuer)"} - {entry.AccountName} (ID: {entry.Id})");
      }
      finally
      {
        if (dbContext is not null)
          await dbContext.DisposeAsync();
      }
    }

    public async Task<IEnumerable<OtpEntryModel>> GetAll()
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();
      try
      {
        var dbEntries = await dbContext.OtpEntries.AsNoTracking().ToListAsync();
        // The Select is deferred, so the OtpEntryModel constructors run when the caller enumerates
        // the result, after the context is disposed, working on the list already in memory.
        var models = dbEntries.Select(dbEntry => new OtpEntryModel(dbEntry));
        return models;
      }
      finally
      {
        if (dbContext is not null)
          await dbContext.DisposeAsync();
      }
    }

    public async Task<OtpEntryModel> GetById(string id)
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();
      try
      {
        // A missing ID throws a general Exception rather than returning null, unlike Delete, which
        // returns false.
        var entry = await dbContext.OtpEntries.FindAsync(id);
        if (entry is null)
          throw new Exception($"OTP entry with id '{id}' not found");

        return new OtpEntryModel(entry);
      }
      finally
      {
        if (dbContext is not null)
          await dbContext.DisposeAsync();
      }
    }

    public string GetOtpCode(OtpEntryModel entry)
    {
      // The result depends on the current time, so two calls on either side of a period boundary
      // give different codes.
      string otpCode = _otpProviderService.GetOtpCode(entry.DecryptedSecret, entry.Period, entry.HashAlgorithm, entry.Digits);
      return otpCode;
    }

    public async Task Update(string id, string? issuer, string accountName)
    {
      using var dbContext = await _dbContextFactory.CreateDbContextAsync();
      try
      {
        var entry = await dbContext.OtpEntries.FindAsync(id);
        if (entry is null)
          throw new Exception($"OTP entry with id '{id}' not found");

        // A blank issuer is stored as null, any other issuer is trimmed, and the account name is
        // always trimmed.
        entry.Issuer = string.IsNullOrWhiteSpace(issuer) ? null : issuer.Trim();
        entry.AccountName = accountName.Trim();

        await dbContext.SaveChangesAsync();

        _log.LogInformation($"Updated OTP entry: {entry.Issuer ?? "(no issuer)"} - {entry.AccountName} (ID: {id})");
      }
      finally
      {
        if (dbContext is not null)
          await dbContext.DisposeAsync();
      }
    }

    public async Task<bool> Delete(string id)
    {
      // Any failure, not only a missing ID, is logged and returned as false.
      try
      {
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
          var entry = await dbContext.OtpEntries.FindAsync(id);
          if (entry is null)
          {
            _log.LogWarning($"OTP entry with id '{id}' not found for deletion");
            return false;
          }

          dbContext.OtpEntries.Remove(entry);
          await dbContext.SaveChangesAsync();

          _log.LogInformation($"Deleted OTP entry: {entry.Issuer ?? "(no issuer)"} - {entry.AccountName} (ID: {id})");
          return true;
        }
        finally
        {
          if (dbContext is not null)
            await dbContext.DisposeAsync();
        }
      }
      catch(Exception ex)
      {
        _log.LogError(ex, $"Error deleting OTP entry with id '{id}'");
        return false;
      }
    }

    public async Task<int> MigrateToDatabaseAsync()
    {
      try
      {
        using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        try
        {
          // File entries are read inside the try, so a failure here is logged and rethrown; a null
          // or empty list returns 0 and leaves the file store untouched.
          var fileEntries = await _fileManager.GetAllAsync();
          if (fileEntries == null || fileEntries.Count == 0)
          {
            return 0;
          }

          // Get existing entry IDs to avoid duplicates
          var existingEntryIds = await dbContext.OtpEntries
              .Select(e => e.Id)
              .ToListAsync();

          int migratedCount = 0;
          foreach (var fileEntry in fileEntries)
          {
            // IDs already in the database are skipped, so running the migration again after the
            // save succeeded does not add duplicates.
            if (!existingEntryIds.Contains(fileEntry.Id))
            {
              // The secret is copied exactly as stored in the file, without calling
              // CryptoHelper.Encrypt as Create does.
              var dbEntry = new Infrastructure.Entities.OtpEntry
              {
                Id = fileEntry.Id,
                AccountName = fileEntry.AccountName,
                Issuer = string.IsNullOrWhiteSpace(fileEntry.Issuer) ? null : fileEntry.Issuer,
                Secret = fileEntry.Secret,
                Period = fileEntry.Period,
                Digits = fileEntry.Digits,
                HashAlgorithm = (int)fileEntry.HashAlgorithm,
                CreationDateTime = fileEntry.CreationDateTime
              };
              await dbContext.OtpEntries.AddAsync(dbEntry);
              migratedCount++;
            }
          }

          // One save covers all added rows, and the file store is cleared only after it succeeds,
          // so a failed save leaves the file entries in place; skipped duplicates are cleared from
          // the file as well.
          await dbContext.SaveChangesAsync();

          // Remove migrated entries from file
          _fileManager.RemoveAll();

          _log.LogInformation($"Successfully migrated {migratedCount} OTP entry records from file to database");
          // The count leaves out skipped entries; for example 5 file entries with 2 already in the
          // database returns 3.
          return migratedCount;
        }
        finally
        {
          if (dbContext is not null)
            await dbContext.DisposeAsync();
        }
      }
      catch (Exception ex)
      {
        // Logged and rethrown, so the caller decides how to handle a failed migration.
        _log.LogError(ex, "Error during OTP entry migration from file to database");
        throw;
      }
    }
  }
}
