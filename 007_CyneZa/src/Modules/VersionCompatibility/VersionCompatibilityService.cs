/*
 * Decides whether the running app version is still supported by each backend server. It keeps a
 * per-version snapshot of those answers in the local database and turns the combined verdict into
 * UI. CheckServerCompatibilityAsync shares one in-flight check per server URL. That check queries
 * the server, normalizes its status text, and merges the result into the stored snapshot under a
 * semaphore by reading the snapshot, replacing that URL's entry, recomputing the aggregate and
 * saving it. On failure it returns the stored entry for that URL, or Unknown.
 * ApplyAggregatedCompatibilityUiAsync shows a blocking page for Required, or a dismissible popup
 * for Recommended that a 24-hour reminder preference can suppress.
 */
using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.VersionCompatibility.Models;
using CyneZa.Pages;
using CyneZa.Utils;
using CyneZa.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.VersionCompatibility
{
    public class VersionCompatibilityService : IVersionCompatibilityService
    {
        /// <summary>
        /// Case-insensitive property matching lets stored per-server JSON map back to the model
        /// even when property name casing differs from the model's.
        /// </summary>
        private readonly JsonSerializerOptions _serializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// How long "remind later" hides the recommended-update popup: chosen at 10:00 UTC, the
        /// popup stays hidden until 10:00 UTC the next day.
        /// </summary>
        private static readonly TimeSpan _recommendedUpdateRemindLaterInterval = TimeSpan.FromHours(24);

        private readonly IWebApiClient _webApiClient;
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly IPopUpsManager _popUpsManager;
        private readonly INavigationService _navigationService;
        private readonly ILogger<VersionCompatibilityService> _logger;
        /// <summary>
        /// Guards _checkServerCompatibilityExecutions, a plain Dictionary that is read and written
        /// both before and after a check is awaited.
        /// </summary>
        private readonly Lock _checkServerCompatibilityLock = new();
        /// <summary>
        /// One in-flight check per server URL, with keys compared ignoring case, so URLs differing
        /// only in letter case share a single request.
        /// </summary>
        private readonly Dictionary<string, Task<ServerVersionCompatibilityResultModel>> _checkServerCompatibilityExecutions = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Serializes snapshot merges. Each merge reads, modifies and rewrites the same row, so two
        /// servers finishing together would otherwise both read the old list, and the later save
        /// would drop the other's entry.
        /// </summary>
        private readonly SemaphoreSlim _mergeSnapshotSemaphore = new(1, 1);

        public VersionCompatibilityService(
            IWebApiClient webApiClient,
            IDbContextFactory<ApplicationContext> dbContextFactory,
            IPopUpsManager popUpsManager,
            INavigationService navigationService,
            ILogger<VersionCompatibilityService> logger)
        {
            _webApiClient = webApiClient;
            _dbContextFactory = dbContextFactory;
            _popUpsManager = popUpsManager;
            _navigationService = navigationService;
            _logger = logger;
        }

        /// <summary>
        /// Returns the newest stored snapshot for the running app version, or null when none exists
        /// or the read fails. Errors are logged, not thrown.
        /// </summary>
        public async Task<VersionCompatibilityResultModel?> GetCachedResultAsync()
        {
            try
            {
                // Snapshots are scoped to the installed version string, so after an app update,
                // rows written by older versions are no longer returned.
                var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                // No tracking is needed because the entity is only mapped to a model. Ordering by
                // CheckedAtUtc picks the latest row if several exist for the version.
                var compatibilityResult = await dbContext.VersionCompatibilityResults
                    .AsNoTracking()
                    .Where(x => x.AppVersion == appVersion)
                    .OrderByDescending(x => x.CheckedAtUtc)
                    .FirstOrDefaultAsync();

                return compatibilityResult == null ? null : MapToModel(compatibilityResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting cached version compatibility result");
                return null;
            }
        }

        /// <summary>
        /// Required always leads to the update page. Recommended shows the popup unless a
        /// remind-later time is still in the future. Ok and Unknown change nothing on screen.
        /// </summary>
        public async Task ApplyAggregatedCompatibilityUiAsync(VersionCompatibilityResultModel merged)
        {
            ArgumentNullException.ThrowIfNull(merged);

            if (merged.AggregatedCompatibilityStatus == VersionCompatibilityStatus.Required)
            {
                await ShowUpdateRequiredPageIdempotentAsync();
            }
            else if (merged.AggregatedCompatibilityStatus == VersionCompatibilityStatus.Recommended)
            {
                if (!IsRecommendedUpdatePostponed())
                {
                    await ShowUpdatePopupAsync();
                }
            }
        }

        /// <summary>
        /// Coalesces concurrent calls for the same URL: a caller arriving while a check runs awaits
        /// that same task instead of sending another request. Request errors inside the check are
        /// replaced by a stored or Unknown result.
        /// </summary>
        public async Task<ServerVersionCompatibilityResultModel> CheckServerCompatibilityAsync(string serverUrl, CancellationToken cancellationToken = default)
        {
            Task<ServerVersionCompatibilityResultModel> runningTask;

            using (_checkServerCompatibilityLock.EnterScope())
            {
                // A completed entry is replaced rather than reused, so each call made after the
                // previous check finished queries the server again.
                if (_checkServerCompatibilityExecutions.TryGetValue(serverUrl, out var existingTask) && !existingTask.IsCompleted)
                {
                    runningTask = existingTask;
                }
                else
                {
                    // Creating and storing the task inside the lock stops a second caller from
                    // slipping in between the lookup and the store and launching a duplicate
                    // request.
                    runningTask = CheckServerCompatibilityCoreAsync(serverUrl, cancellationToken);
                    _checkServerCompatibilityExecutions[serverUrl] = runningTask;
                }
            }

            try
            {
                return await runningTask;
            }
            finally
            {
                // Every awaiting caller reaches this cleanup. The reference check removes the
                // entry only while it is still this finished task, so a newer check stored under
                // the same URL stays in place.
                using (_checkServerCompatibilityLock.EnterScope())
                {
                    if (_checkServerCompatibilityExecutions.TryGetValue(serverUrl, out var completedTask) &&
                        completedTask.IsCompleted &&
                        ReferenceEquals(completedTask, runningTask))
                    {
                        _checkServerCompatibilityExecutions.Remove(serverUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Sets UpdateRequiredPage as root unless it is already the window root, the root of a
        /// NavigationPage root, or anywhere on that navigation stack. This keeps repeated Required
        /// results from navigating again.
        /// </summary>
        public async Task ShowUpdateRequiredPageIdempotentAsync()
        {
            try
            {
                var rootPage = AppWindow.RootPage;
                if (rootPage is NavigationPage navigationPage)
                {
                    var rootNavigationPage = navigationPage.RootPage;
                    if (rootNavigationPage is UpdateRequiredPage)
                    {
                        _logger.LogInformation("UpdateRequiredPage is already open, skipping navigation");
                        return;
                    }

                    if (navigationPage.Navigation?.NavigationStack?.Any(p => p is UpdateRequiredPage) == true)
                    {
                        _logger.LogInformation("UpdateRequiredPage is already in navigation stack, skipping navigation");
                        return;
                    }
                }
                else if (rootPage is UpdateRequiredPage)
                {
                    _logger.LogInformation("UpdateRequiredPage is already open, skipping navigation");
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure while inspecting the page tree must not keep the update page from
                // appearing, so navigation proceeds anyway.
                _logger.LogWarning(ex, "Error checking if UpdateRequiredPage is already open, proceeding with navigation");
            }

            _logger.LogInformation("Navigating to UpdateRequiredPage due to version compatibility warning");
            await _navigationService.SetRootPage<UpdateRequiredPage>();
        }

        /// <summary>
        /// Upserts the snapshot keyed by app version: each version holds one row, with its server
        /// results stored as JSON. Failures are logged and not rethrown.
        /// </summary>
        private async Task SaveResultAsync(VersionCompatibilityResultModel result)
        {
            try
            {
                var serverResults = JsonSerializer.Serialize(result.ServerResults, _serializerOptions);
                await using var dbContext = await _dbContextFactory.CreateDbContextAsync();

                // FindAsync looks up by primary key, which the entity built below sets to the app
                // version.
                var existingCompatibilityResult = await dbContext.VersionCompatibilityResults.FindAsync(result.AppVersion);
                
                // Used only on the insert path. An existing row is already tracked and is updated
                // in place, since adding a second instance with the same key would conflict with
                // the tracked one.
                var entity = new VersionCompatibilityResult
                {
                    Id = result.AppVersion,
                    AppVersion = result.AppVersion,
                    AggregatedCompatibilityStatus = result.AggregatedCompatibilityStatus.ToServerString(),
                    CheckedAtUtc = result.CheckedAtUtc,
                    ServerResultsJson = serverResults
                };
                if (existingCompatibilityResult == null)
                {
                    _logger.LogInformation("No existing version compatibility record found for app version {AppVersion}, creating new record.", result.AppVersion);
                    dbContext.VersionCompatibilityResults.Add(entity);
                }
                else
                {
                    _logger.LogInformation("Existing version compatibility record found for app version {AppVersion}, updating record.", result.AppVersion);
                    existingCompatibilityResult.AppVersion = result.AppVersion;
                    existingCompatibilityResult.AggregatedCompatibilityStatus = result.AggregatedCompatibilityStatus.ToServerString();
                    existingCompatibilityResult.CheckedAtUtc = result.CheckedAtUtc;
                    existingCompatibilityResult.ServerResultsJson = serverResults;
                }

                await dbContext.SaveChangesAsync();

                // Deletes rows for this version that were checked earlier than the saved result,
                // keeping only the newest timestamp for the version.
                var legacyIds = await dbContext.VersionCompatibilityResults
                    .Where(x => x.AppVersion == result.AppVersion && x.CheckedAtUtc < result.CheckedAtUtc)
                    .ToListAsync();

                if (legacyIds.Count > 0)
                {
                    dbContext.VersionCompatibilityResults.RemoveRange(legacyIds);
                }

                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving version compatibility result");
            }
        }

        /// <summary>
        /// Fallback after a failed network check. Returns the last stored entry for this URL,
        /// matched ignoring case, from the current version's snapshot. Returns null if there is no
        /// snapshot, the snapshot belongs to another version, or it lists no such URL.
        /// </summary>
        private async Task<ServerVersionCompatibilityResultModel?> TryGetFallbackCachedServerResultAsync(string serverUrl)
        {
            var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;

            VersionCompatibilityResultModel? cached;
            try
            {
                cached = await GetCachedResultAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error reading compatibility snapshot for per-server fallback");
                return null;
            }

            if (cached == null)
            {
                return null;
            }

            if (cached.AppVersion != appVersion)
            {
                return null;
            }

            var match = cached.ServerResults?.FirstOrDefault(r =>
                string.Equals(r.ServerUrl, serverUrl, StringComparison.OrdinalIgnoreCase));

            if (match == null)
            {
                _logger.LogDebug("No snapshot entry for server URL '{ServerUrl}' to use after network error", serverUrl);
            }

            return match;
        }

        /// <summary>
        /// Asks the server about the running app version, records the answer in the snapshot and
        /// returns it. The merge finishes before returning, so the snapshot is updated, or the
        /// failure logged, before any caller sees the result.
        /// </summary>
        private async Task<ServerVersionCompatibilityResultModel> CheckServerCompatibilityCoreAsync(string serverUrl, CancellationToken cancellationToken)
        {
            try
            {
                var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
                _logger.LogInformation("Checking version compatibility for server URL '{ServerUrl}'", serverUrl);

                var response = await _webApiClient.GetVersionCompatibilityAsync(serverUrl, appVersion);
                var status = NormalizeStatus(response.Status);

                var result = new ServerVersionCompatibilityResultModel
                {
                    ServerUrl = serverUrl,
                    Status = status,
                    CheckedAtUtc = DateTime.UtcNow,
                };

                await MergeSingleServerResultIntoStoredSnapshotAsync(result);
                return result;
            }
            catch (Exception ex)
            {
                // Any failure in the request or in building the result lands here. The stored
                // answer beats Unknown, so a server that last said Required still reads as
                // Required while it is unreachable.
                _logger.LogError(ex, "Error when checking server version compatibility for server '{ServerUrl}'", serverUrl);
                var fromSnapshot = await TryGetFallbackCachedServerResultAsync(serverUrl);
                if (fromSnapshot != null)
                {
                    _logger.LogInformation(
                        "Using stored compatibility snapshot for server URL '{ServerUrl}' after network error",
                        serverUrl);
                    return fromSnapshot;
                }

                // Neither this Unknown nor the snapshot fallback is merged back, so an outage
                // leaves the stored statuses unchanged.
                return new ServerVersionCompatibilityResultModel
                {
                    ServerUrl = serverUrl,
                    Status = VersionCompatibilityStatus.Unknown,
                    CheckedAtUtc = DateTime.UtcNow,
                };
            }
        }

        /// <summary>
        /// Copies the stored server list, removes any entry whose URL matches ignoring case,
        /// appends the new result and recomputes the aggregate. For example, stored [A: Ok, B:
        /// Required] merged with B: Ok gives [A: Ok, B: Ok] and aggregate Ok.
        /// </summary>
        private async Task MergeSingleServerResultIntoStoredSnapshotAsync(ServerVersionCompatibilityResultModel serverResult)
        {
            // Taken before reading so that no other merge can save between this read and this
            // save.
            await _mergeSnapshotSemaphore.WaitAsync();
            try
            {
                var appVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString;
                VersionCompatibilityResultModel? existing = null;
                try
                {
                    existing = await GetCachedResultAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Could not load existing compatibility snapshot for merge");
                }

                var byUrl = existing?.ServerResults != null
                    ? new List<ServerVersionCompatibilityResultModel>(existing.ServerResults)
                    : new List<ServerVersionCompatibilityResultModel>();

                byUrl.RemoveAll(r => string.Equals(r.ServerUrl, serverResult.ServerUrl, StringComparison.OrdinalIgnoreCase));
                byUrl.Add(serverResult);

                var merged = BuildAggregatedResult(byUrl, appVersion);
                await SaveResultAsync(merged);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to merge per-server compatibility into cache");
            }
            finally
            {
                // Released in finally so a failed merge cannot leave later merges waiting forever.
                _mergeSnapshotSemaphore.Release();
            }
        }

        /// <summary>
        /// True only while a stored remind-later time parses and lies in the future. A missing or
        /// unparsable value counts as not postponed, so the popup shows.
        /// </summary>
        private bool IsRecommendedUpdatePostponed()
        {
            var postponedUntilRaw = Preferences.Get(Defines.RECOMMENDED_UPDATE_POSTPONED_UNTIL_UTC, null);
            if (string.IsNullOrEmpty(postponedUntilRaw))
            {
                return false;
            }

            // RoundtripKind keeps the UTC kind written by the "o" format in
            // SetRecommendedUpdatePostponedUntil, so comparing with UtcNow is not shifted by the
            // local offset.
            if (!DateTime.TryParse(postponedUntilRaw, null,
                    System.Globalization.DateTimeStyles.RoundtripKind,
                    out var postponedUntilUtc))
            {
                return false;
            }

            return DateTime.UtcNow < postponedUntilUtc;
        }

        private void SetRecommendedUpdatePostponedUntil(DateTime untilUtc)
        {
            Preferences.Set(Defines.RECOMMENDED_UPDATE_POSTPONED_UNTIL_UTC, untilUtc.ToString("o"));
        }

        /// <summary>
        /// Confirming opens the app store. The secondary button stores now plus 24 hours as the
        /// postponement that IsRecommendedUpdatePostponed checks. It is shown as non-critical
        /// because in this class it is called only for Recommended.
        /// </summary>
        private Task ShowUpdatePopupAsync()
        {
            var title = LocalizedResources.Instance["ConfirmationPopup.UpdateRequired.Title"];
            var description = LocalizedResources.Instance["ConfirmationPopup.UpdateRequired.Description"];
            var confirm = LocalizedResources.Instance["ConfirmationPopup.UpdateRequired.Confirm"];
            var secondaryButtonText = LocalizedResources.Instance["ConfirmationPopup.UpdateRequired.RemindLater"];

            return _popUpsManager.ShowConfirmationPopup(
                title,
                description,
                confirm,
                AppStoreHelper.OpenAppStoreAsync,
                () =>
                {
                    SetRecommendedUpdatePostponedUntil(DateTime.UtcNow.Add(_recommendedUpdateRemindLaterInterval));
                    return Task.CompletedTask;
                },
                isCritical: false,
                cancelButtonText: secondaryButtonText);
        }

        /// <summary>
        /// The aggregated status string is read back through NormalizeStatus, so any stored text
        /// other than the three recognized values becomes Unknown.
        /// </summary>
        private VersionCompatibilityResultModel MapToModel(VersionCompatibilityResult entity)
        {
            var serverResults = DeserializeServerResults(entity.ServerResultsJson);
            return new VersionCompatibilityResultModel
            {
                AppVersion = entity.AppVersion,
                AggregatedCompatibilityStatus = NormalizeStatus(entity.AggregatedCompatibilityStatus),
                CheckedAtUtc = entity.CheckedAtUtc,
                ServerResults = serverResults,
            };
        }

        /// <summary>
        /// Empty text, a JSON null or malformed JSON all yield an empty list. A damaged snapshot
        /// then acts like one with no servers instead of failing the read.
        /// </summary>
        private List<ServerVersionCompatibilityResultModel> DeserializeServerResults(string? serialized)
        {
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return new List<ServerVersionCompatibilityResultModel>();
            }

            try
            {
                return JsonSerializer.Deserialize<List<ServerVersionCompatibilityResultModel>>(serialized, _serializerOptions)
                    ?? new List<ServerVersionCompatibilityResultModel>();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to deserialize cached version compatibility results.");
                return new List<ServerVersionCompatibilityResultModel>();
            }
        }

        /// <summary>
        /// Stamps the merged snapshot with the current time, not with any server's check time.
        /// SaveResultAsync then treats this stamp as the newest for the version.
        /// </summary>
        private VersionCompatibilityResultModel BuildAggregatedResult(
            List<ServerVersionCompatibilityResultModel> serverResults,
            string appVersion)
        {
            var overallStatus = CalculateOverallStatus(serverResults);

            return new VersionCompatibilityResultModel
            {
                AppVersion = appVersion,
                AggregatedCompatibilityStatus = overallStatus,
                CheckedAtUtc = DateTime.UtcNow,
                ServerResults = serverResults,
            };
        }

        /// <summary>
        /// The worst status wins, in the order Required, Recommended, Unknown, Ok, and an empty
        /// list is Unknown. For example, [Ok, Unknown, Recommended] gives Recommended, and [Ok,
        /// Unknown] gives Unknown, so Ok needs every server to report Ok.
        /// </summary>
        private VersionCompatibilityStatus CalculateOverallStatus(List<ServerVersionCompatibilityResultModel> serverResults)
        {
            if (serverResults == null || serverResults.Count == 0)
            {
                return VersionCompatibilityStatus.Unknown;
            }

            if (serverResults.Any(r => r.Status == VersionCompatibilityStatus.Required))
            {
                return VersionCompatibilityStatus.Required;
            }

            if (serverResults.Any(r => r.Status == VersionCompatibilityStatus.Recommended))
            {
                return VersionCompatibilityStatus.Recommended;
            }

            if (serverResults.Any(r => r.Status == VersionCompatibilityStatus.Unknown))
            {
                return VersionCompatibilityStatus.Unknown;
            }

            return VersionCompatibilityStatus.Ok;
        }

        /// <summary>
        /// Maps server text to the enum after trimming and lowercasing, so " Required_Update "
        /// counts as Required. Blank or unrecognized text becomes Unknown with a warning.
        /// </summary>
        private VersionCompatibilityStatus NormalizeStatus(string statusString)
        {
            if (string.IsNullOrWhiteSpace(statusString))
            {
                _logger.LogWarning("Empty version compatibility status, defaulting to Unknown.");
                return VersionCompatibilityStatus.Unknown;
            }

            statusString = statusString.Trim().ToLowerInvariant();

            switch (statusString)
            {
                case "ok":
                    return VersionCompatibilityStatus.Ok;
                case "recommended_update":
                    return VersionCompatibilityStatus.Recommended;
                case "required_update":
                    return VersionCompatibilityStatus.Required;
                default:
                    _logger.LogWarning("Unknown version compatibility status '{statusString}', defaulting to Unknown.", statusString);
                    return VersionCompatibilityStatus.Unknown;
            }
        }
    }
}
