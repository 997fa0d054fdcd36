/*
 * Declares the asynchronous contract for version compatibility: reading a cached result, checking
 * one server URL, and applying a merged result to the UI.
 */
using System.Threading;
using System.Threading.Tasks;
using CyneZa.Modules.VersionCompatibility.Models;

namespace CyneZa.Interfaces.Services
{
    public interface IVersionCompatibilityService
    {
        Task<VersionCompatibilityResultModel> GetCachedResultAsync();
        /// <summary>
        /// The token defaults to CancellationToken.None, so callers may omit it.
        /// </summary>
        Task<ServerVersionCompatibilityResultModel> CheckServerCompatibilityAsync(string serverUrl, CancellationToken cancellationToken = default);
        Task ShowUpdateRequiredPageIdempotentAsync();
        Task ApplyAggregatedCompatibilityUiAsync(VersionCompatibilityResultModel merged);
    }
}
