/*
 * Applies any pending Entity Framework Core migrations to the context's database, logging failures
 * instead of rethrowing them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CyneZa.Infrastructure.Utils
{
    public static class DatabaseUtils
    {
        public static async Task InitializeDatabaseAsync(DbContext dbContext, ILogger? logger = null)
        {
            try
            {
                await dbContext.Database.MigrateAsync();
            }
            catch (Exception ex)
            {
                // Without a logger the exception is dropped, so callers see normal completion
                // either way.
                logger?.LogError(ex, "Error initializing database");
            }
        }
    }
}
