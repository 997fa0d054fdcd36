using CyneZa.Communication;
using CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles.Models;
using CyneZa.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using CyneZa.Communication.Authorization;
using UserProfileEntity = CyneZa.Infrastructure.Entities.UserProfile;

namespace CyneZa.Modules.UserProfiles
{
    /// <summary>
    /// Service implementation for managing user profile synchronization.
    /// </summary>
    public class UserProfileService : IUserProfileService
    {
        private readonly IDbContextFactory<ApplicationContext> _dbContextFactory;
        private readonly IWebApiClient _webApiClient;
        private readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<UserProfileService> _logger;
        private int? _cachedEffectiveSessionLifetime;

        public UserProfileService(
            IDbContextFactory<ApplicationContext> dbContextFactory,
            IWebApiClient webApiClient,
            IAuthenticatorFido2CredentialsService fido2CredentialsService,
            IServiceProvider serviceProvider,
            ILogger<UserProfileService> logger)
        {
            _dbContextFactory = dbContextFactory;
            _webApiClient = webApiClient;
            _fido2CredentialsService = fido2CredentialsService;
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Synchronizes profiles for all FIDO2 credentials from servers.
        /// </summary>
        public async Task SyncProfilesAsync()
        {
            try
            {
                _logger.LogInformation("Starting user profile synchronization");

                // 1. Get all FIDO2 credentials
                var credentials = await _fido2CredentialsService.GetFido2Credentials(null);

                if (credentials == null || credentials.Count == 0)
                {
                    _logger.LogInformation("No FIDO2 credentials found, skipping profile sync");
                    return;
                }

                _logger.LogInformation("Found {Count} FIDO2 credentials to sync profiles for", credentials.Count);

                // 2. Use factory to create a DbContext for all operations
                var dbContext = await _dbContextFactory.CreateDbContextAsync();

                try
                {
                    // 3. Fetch and update profiles for each credential
                    foreach (var credential in credentials)
                    {
                        await FetchProfileFromServerToLocalDatabaseAsync(credential.Id, credential.RpId, dbContext);
                    }

                    // 4. Save all changes
                    await dbContext.SaveChangesAsync();

                    // 5. Calculate and save effective session lifetime to SecureStorage
                    await SaveEffectiveSessionLifetimeToSecureStorageAsync();

                    _logger.LogInformation("User profile synchronization completed successfully");
                }
                finally
                {
                    if (dbContext != null)
                        await dbContext.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during user profile synchronization");
                throw;
            }
        }

        /// <summary>
        /// Synchronizes profile for a specific FIDO2 credential.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID to sync profile for</param>
        public async Task SyncProfileForCredentialAsync(string credentialId)
        {
            try
            {
                // Get the specific FIDO2 credential
                var credential = await _fido2CredentialsService.GetFido2Credential(credentialId);

                if (credential == null)
                {
                    _logger.LogWarning("No FIDO2 credential found with ID {CredentialId}, cannot sync profile", credentialId);
                    return;
                }

                // Use factory to create a DbContext
                var dbContext = await _dbContextFactory.CreateDbContextAsync();

                try
                {
                    // Fetch and update profile for this credential
                    await FetchProfileFromServerToLocalDatabaseAsync(credential.Id, credential.RpId, dbContext);

                    // Save changes
                    await dbContext.SaveChangesAsync();

                    // Calculate and save effective session lifetime to SecureStorage
                    await SaveEffectiveSessionLifetimeToSecureStorageAsync();

                    _logger.LogInformation("User profile synchronization completed for credential {CredentialId}", credentialId);
                }
                finally
                {
                    if (dbContext != null)
                        await dbContext.DisposeAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during user profile synchronization for credential {CredentialId}", credentialId);
                throw;
            }
        }

        /// <summary>
        /// Fetches profile from server and updates local database.
        /// Handles primary and secondary servers with fallback to defaults.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID</param>
        /// <param name="rpId">Relying party ID (server name)</param>
        /// <param name="dbContext">Database context to use for operations</param>
        private async Task FetchProfileFromServerToLocalDatabaseAsync(string credentialId, string rpId, ApplicationContext dbContext)
        {
            try
            {
                var serverUrl = UriUtils.GetUrlFromServerName(rpId);

                // Initialize auth token provider and get token
                var tokenProvider = _serviceProvider.GetService<IAuthTokenProvider>();
                tokenProvider.Initialize(serverUrl, credentialId);
                await tokenProvider.GetToken();

                // Check if credential is Console Admin
                var isConsoleAdmin = tokenProvider.IsConsoleAdmin();
                if (isConsoleAdmin)
                {
                    _logger.LogInformation("Credential {CredentialId} is a Console Admin, skipping profile fetch and applying admin default profile", credentialId);

                    // Ensure admin default profile exists/updated in database
                    await EnsureAdminDefaultProfileAsync(credentialId, dbContext);
                    return;
                }

                _logger.LogInformation("Fetching user profile for credential {CredentialId} from {ServerUrl}", credentialId, serverUrl);

                var profileDto = await tokenProvider.ExecuteAuthorizedRequestAsync(
                    jwt => _webApiClient.GetUserProfileAsync(serverUrl, jwt),
                    _logger
                );

                if (profileDto != null)
                {
                    // Check if profile already exists in database
                    var existingProfile = await dbContext.UserProfiles
                        .FirstOrDefaultAsync(p => p.Fido2CredentialId == credentialId);

                    if (existingProfile != null)
                    {
                        // Update existing profile
                        _logger.LogInformation("Updating existing profile for credential {CredentialId}", credentialId);
                        existingProfile.UpdateFromDto(profileDto);
                    }
                    else
                    {
                        // Create new profile
                        _logger.LogInformation("Creating new profile for credential {CredentialId}", credentialId);
                        var newProfile = profileDto.ToEntity(credentialId);
                        dbContext.UserProfiles.Add(newProfile);
                    }
                }
                else
                {
                    // Server returned null, will use cached profile from database
                    _logger.LogWarning("Received null profile for credential {CredentialId}, will use or create default", credentialId);

                    // Ensure default profile exists if no cached profile
                    await EnsureDefaultProfileOnlyWhenNoCachedAsync(credentialId, dbContext);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error syncing profile for credential {CredentialId}", credentialId);

                // Don't throw - try to use cached profile on error
                // Only create defaults when there is no cached profile
                await EnsureDefaultProfileOnlyWhenNoCachedAsync(credentialId, dbContext);
            }
        }

        /// <summary>
        /// Ensures that a default profile exists in database ONLY if there is no cached profile for this credential.
        /// This preserves cached profiles when server is unavailable.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID</param>
        /// <param name="dbContext">Database context</param>
        private async Task EnsureDefaultProfileOnlyWhenNoCachedAsync(string credentialId, ApplicationContext dbContext)
        {
            var existingProfile = await dbContext.UserProfiles
                .FirstOrDefaultAsync(p => p.Fido2CredentialId == credentialId);

            if (existingProfile != null)
            {
                // Cached profile already exists - keep it instead of overwriting with defaults
                _logger.LogInformation("Profile load failed for credential {CredentialId}, keeping existing cached profile", credentialId);
                return;
            }

            // No cached profile exists - create default profile so app can function
            _logger.LogInformation("Creating default profile for credential {CredentialId} (no cached profile)", credentialId);
            var defaultProfile = UserProfileDefaults.GetDefaultProfile(credentialId);
            dbContext.UserProfiles.Add(defaultProfile);
        }

        /// <summary>
        /// Ensures that an admin default profile exists or is updated in the database.
        /// This is called when a credential is identified as a Console Admin.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID</param>
        /// <param name="dbContext">Database context</param>
        private async Task EnsureAdminDefaultProfileAsync(string credentialId, ApplicationContext dbContext)
        {
            var existingProfile = await dbContext.UserProfiles
                .FirstOrDefaultAsync(p => p.Fido2CredentialId == credentialId);

            var adminDefaultProfile = UserProfileDefaults.GetAdminDefaultProfile(credentialId);

            if (existingProfile == null)
            {
                // Create new admin default profile
                _logger.LogInformation("Creating admin default profile for credential {CredentialId}", credentialId);
                dbContext.UserProfiles.Add(adminDefaultProfile);
            }
            else
            {
                // Update existing profile with admin defaults
                _logger.LogInformation("Updating profile to admin default for credential {CredentialId}", credentialId);
                existingProfile.IsSsoAccountsManagementEnabled = adminDefaultProfile.IsSsoAccountsManagementEnabled;
                existingProfile.CanConfigureNfc = adminDefaultProfile.CanConfigureNfc;
                existingProfile.AppAuthSessionLifetime = adminDefaultProfile.AppAuthSessionLifetime;
                existingProfile.LastSyncedAt = adminDefaultProfile.LastSyncedAt;
                existingProfile.IsDefault = adminDefaultProfile.IsDefault;
            }
        }

        /// <summary>
        /// Gets the effective session lifetime (minimum across all profiles).
        /// </summary>
        private async Task<int> CalculateEffectiveSessionLifetimeFromDatabaseAsync()
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var hasProfiles = await dbContext.UserProfiles.AsNoTracking().AnyAsync();
                if (!hasProfiles)
                {
                    _logger.LogInformation("No profiles found, returning default session lifetime");
                    return UserProfileDefaults.DefaultAppAuthSessionLifetime;
                }

                var minimumLifetime = await dbContext.UserProfiles
                    .AsNoTracking()
                    .MinAsync(p => p.AppAuthSessionLifetime);

                _logger.LogInformation("Calculated effective session lifetime from database: {LifetimeInSeconds} seconds", minimumLifetime);
                return minimumLifetime;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Calculates and saves the effective session lifetime to SecureStorage.
        /// </summary>
        private async Task SaveEffectiveSessionLifetimeToSecureStorageAsync()
        {
            try
            {
                var effectiveLifetime = await CalculateEffectiveSessionLifetimeFromDatabaseAsync();
                await Microsoft.Maui.Storage.SecureStorage.SetAsync(Defines.EFFECTIVE_SESSION_LIFETIME_KEY, effectiveLifetime.ToString());
                _cachedEffectiveSessionLifetime = effectiveLifetime;
                _logger.LogInformation("Saved effective session lifetime to SecureStorage: {LifetimeInSeconds} seconds", effectiveLifetime);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving effective session lifetime to SecureStorage");
            }
        }

        /// <summary>
        /// Recalculates the effective session lifetime and saves it to SecureStorage.
        /// Should be called when profiles are added or removed.
        /// </summary>
        public async Task RecalculateEffectiveSessionLifetimeAsync()
        {
            await SaveEffectiveSessionLifetimeToSecureStorageAsync();
        }

        /// <summary>
        /// Gets the profile for a specific FIDO2 credential.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID</param>
        /// <returns>UserProfile or default profile if not found</returns>
        public async Task<UserProfileEntity> GetProfileForCredentialAsync(string credentialId)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var profile = await dbContext.UserProfiles
                    .AsNoTracking()
                    .FirstOrDefaultAsync(p => p.Fido2CredentialId == credentialId);

                if (profile != null)
                {
                    return profile;
                }

                // Return default profile if not found
                _logger.LogInformation("No profile found for credential {CredentialId}, returning default", credentialId);
                return UserProfileDefaults.GetDefaultProfile(credentialId);
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }

        /// <summary>
        /// Gets the effective session lifetime from SecureStorage.
        /// If not found in SecureStorage, calculates it from all profiles and saves it.
        /// </summary>
        /// <returns>Effective session lifetime in seconds</returns>
        public async Task<int> GetEffectiveSessionLifetimeAsync()
        {
            // First check memory cache
            if (_cachedEffectiveSessionLifetime.HasValue)
            {
                _logger.LogInformation("Returning cached effective session lifetime: {LifetimeInSeconds} seconds", _cachedEffectiveSessionLifetime.Value);
                return _cachedEffectiveSessionLifetime.Value;
            }

            // Try to load from SecureStorage
            try
            {
                var lifetimeString = await Microsoft.Maui.Storage.SecureStorage.GetAsync(Defines.EFFECTIVE_SESSION_LIFETIME_KEY);
                if (!string.IsNullOrEmpty(lifetimeString) && int.TryParse(lifetimeString, out int lifetime))
                {
                    _cachedEffectiveSessionLifetime = lifetime;
                    _logger.LogInformation("Loaded effective session lifetime from SecureStorage: {LifetimeInSeconds} seconds", lifetime);
                    return lifetime;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error reading effective session lifetime from SecureStorage, will calculate from database");
            }

            // Not found in SecureStorage, calculate from database and save
            _logger.LogInformation("Effective session lifetime not found in SecureStorage, calculating from database");
            var calculatedLifetime = await CalculateEffectiveSessionLifetimeFromDatabaseAsync();

            // Save to SecureStorage
            try
            {
                await Microsoft.Maui.Storage.SecureStorage.SetAsync(Defines.EFFECTIVE_SESSION_LIFETIME_KEY, calculatedLifetime.ToString());
                _cachedEffectiveSessionLifetime = calculatedLifetime;
                _logger.LogInformation("Saved calculated effective session lifetime to SecureStorage: {LifetimeInSeconds} seconds", calculatedLifetime);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving calculated effective session lifetime to SecureStorage");
            }

            return calculatedLifetime;
        }

        /// <summary>
        /// Gets whether a specific credential can configure NFC devices.
        /// </summary>
        /// <param name="credentialId">FIDO2 credential ID</param>
        /// <returns>True if the credential can configure NFC, false otherwise</returns>
        public async Task<bool> CanConfigureNfcForCredentialAsync(string credentialId)
        {
            var dbContext = await _dbContextFactory.CreateDbContextAsync();
            try
            {
                var profile = await dbContext.UserProfiles
                    .AsNoTracking()
                    .FirstOrDefaultAsync(p => p.Fido2CredentialId == credentialId);

                var canConfigure = profile?.CanConfigureNfc ?? false;
                _logger.LogInformation("Can configure NFC for credential {CredentialId}: {CanConfigure}", credentialId, canConfigure);
                return canConfigure;
            }
            finally
            {
                if (dbContext != null)
                    await dbContext.DisposeAsync();
            }
        }
    }
}
