using CyneZa.Models;

namespace CyneZa.Interfaces.Services;

public interface IOtpEntriesService
{
    /// <summary>
    /// Gets all OTP entries.
    /// </summary>
    /// <returns>The OTP entries.</returns>
    Task<IEnumerable<OtpEntryModel>> GetAll();

    /// <summary>
    /// Gets the OTP entry by specified id.
    /// </summary>
    /// <param name="id">The id.</param>
    Task<OtpEntryModel> GetById(string id);

    /// <summary>
    /// Creates the OTP entry.
    /// </summary>
    /// <param name="otpParameters">The OTP parameters.</param>
    Task Create(OtpParameters otpParameters);

    /// <summary>
    /// Gets the current OTP code for the specified OTP entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    string GetOtpCode(OtpEntryModel entry);

    /// <summary>
    /// Changes the Issuer and/or AccountName attributes of the OTP entry.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="issuer">The issuer.</param>
    /// <param name="accountName">The account name.</param>
    Task Update(string id, string issuer, string accountName);

    /// <summary>
    /// Deletes the specified OTP entry.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>True if the entry was deleted, otherwise false.</returns>
    Task<bool> Delete(string id);

    /// <summary>
    /// Migrates OTP entries from file storage to database. Idempotent — safe to call multiple times.
    /// </summary>
    /// <returns>Count of entries processed (migrated or already present in DB).</returns>
    Task<int> MigrateToDatabaseAsync();
}
