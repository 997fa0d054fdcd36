/*
 * Declares asynchronous operations to read a cached compatibility result, check one server by URL
 * with optional cancellation, and apply update-related UI.
 */
using CyneZa.Modules.VersionCompatibility.Models;

namespace CyneZa.Interfaces.Services
{
    public interface IVersionCompatibilityService
    {
        Task<VersionCompatibilityResultModel> GetCachedResultAsync();
        /// <summary>
        /// The cancellationToken defaults to none, so callers may leave the check uncancellable.
        /// </summary>
        Task<ServerVersionCompatibilityResultModel> CheckServerCompatibilityAsync(string serverUrl, CancellationToken cancellationToken = default);
        Task ShowUpdateRequiredPageIdempotentAsync();
        Task ApplyAggregatedCompatibilityUiAsync(VersionCompatibilityResultModel merged);
    }
}
