/*
 * Prepares a SQLite database through Entity Framework Core when a process starts. The start-up
 * entry point first deletes any rows in the migrations lock table, then runs the shared
 * initialization, which applies migrations and switches the journal mode to write-ahead logging.
 * Each raw SQL step opens the context's connection and closes it in a finally block. Failures in
 * lock release and in initialization are logged through the optional logger, not thrown, so the
 * caller carries on even when the database could not be prepared.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Infrastructure.Utils
{
    public static class DatabaseUtils
    {
        /// <summary>
        /// Table whose rows are deleted at start-up to release a leftover migrations lock.
        /// </summary>
        private const string MigrationLockTable = "__EFMigrationsLock";

        /// <summary>
        /// Initializes the database at process start, first releasing a migrations lock left behind
        /// by a process that was ended while it migrated the shared database.
        /// </summary>
        public static async Task InitializeDatabaseAtProcessStartAsync(DbContext dbContext, ILogger logger = null)
        {
            // Lock-release errors are only logged, so initialization below still runs.
            try
            {
                // Holds the number of deleted rows: one leftover row gives 1 and a warning, while
                // 0 logs nothing.
                var releasedLocks = await ReleaseAbandonedMigrationLockAsync(dbContext);
                if (releasedLocks > 0)
                {
                    logger?.LogWarning("Released {Count} migration lock(s) left by a process that ended during a migration", releasedLocks);
                }
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Error releasing an abandoned migration lock");
            }

            await InitializeDatabaseAsync(dbContext, logger);
        }

        /// <summary>
        /// Removes row(s) from the migrations lock table. Only call this while no other process is
        /// migrating the database - a lock left by a running migration belongs to it.
        /// </summary>
        /// <returns>Number of released lock rows.</returns>
        private static async Task<int> ReleaseAbandonedMigrationLockAsync(DbContext dbContext)
        {
            var databaseCreator = dbContext.GetService<IRelationalDatabaseCreator>();
            // Checking existence first keeps this step from touching a database that migrations
            // have not created yet.
            if (!await databaseCreator.ExistsAsync())
            {
                return 0;  // no database yet, so no lock to release
            }

            // Opening explicitly keeps one connection for both commands, and the finally closes it
            // even on either early return.
            await dbContext.Database.OpenConnectionAsync();
            try
            {
                var connection = dbContext.Database.GetDbConnection();

                await using var tableCommand = connection.CreateCommand();
                // Queries the SQLite catalog so the DELETE only runs when the table exists, since
                // deleting from a missing table would throw.
                tableCommand.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '__EFMigrationsLock';";
                if (Convert.ToInt64(await tableCommand.ExecuteScalarAsync()) == 0)
                {
                    return 0;  // no lock table yet, so no lock to release
                }

                await using var deleteCommand = connection.CreateCommand();
                deleteCommand.CommandText = $"DELETE FROM \"{MigrationLockTable}\";";
                // The affected-row count is the number the caller reports.
                return await deleteCommand.ExecuteNonQueryAsync();
            }
            finally
            {
                await dbContext.Database.CloseConnectionAsync();
            }
        }

        public static async Task InitializeDatabaseAsync(DbContext dbContext, ILogger logger = null)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Counted before MigrateAsync, because afterwards nothing is pending; null when
                // counting fails.
                var pendingMigrations = await CountPendingMigrationsAsync(dbContext);

                await dbContext.Database.MigrateAsync();

                var journalMode = await SetWalJournalModeAsync(dbContext);
                if (string.Equals(journalMode, "wal", StringComparison.OrdinalIgnoreCase))
                {
                    logger?.LogInformation("Database journal mode: {JournalMode}", journalMode);
                }
                else
                {
                    logger?.LogWarning("Database journal mode is {JournalMode}, not wal", journalMode);
                }

                // For example, three pending migrations log "3", and a failed count logs
                // "unknown".
                logger?.LogInformation("Database initialized in {ElapsedMs} ms, pending migrations applied: {Pending}",
                    stopwatch.ElapsedMilliseconds, pendingMigrations?.ToString() ?? "unknown");
            }
            catch (Exception ex)
            {
                // Errors end here as a log entry, so callers never see an initialization failure.
                logger?.LogError(ex, "Error initializing database after {ElapsedMs} ms", stopwatch.ElapsedMilliseconds);
            }
        }

        private static async Task<int?> CountPendingMigrationsAsync(DbContext dbContext)
        {
            try
            {
                return (await dbContext.Database.GetPendingMigrationsAsync()).Count();
            }
            catch
            {
                return null;  // diagnostics only, never fail initialization over this
            }
        }

        private static async Task<string> SetWalJournalModeAsync(DbContext dbContext)
        {
            await dbContext.Database.OpenConnectionAsync();
            try
            {
                await using var command = dbContext.Database.GetDbConnection().CreateCommand();
                command.CommandText = "PRAGMA journal_mode=WAL;";
                // A null scalar yields null, which the caller logs as a non-wal mode.
                return (await command.ExecuteScalarAsync())?.ToString();
            }
            finally
            {
                await dbContext.Database.CloseConnectionAsync();
            }
        }
    }
}
