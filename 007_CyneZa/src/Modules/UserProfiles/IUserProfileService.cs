/*
 * Declares async user-profile operations: syncing all profiles or one credential's, fetching a
 * credential's profile, checking whether NFC can be configured, and reading or recalculating the
 * effective session lifetime.
 */
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.UserProfiles
{
    public interface IUserProfileService
    {
        Task SyncProfilesAsync();
        Task SyncProfileForCredentialAsync(string credentialId);
        Task<UserProfile> GetProfileForCredentialAsync(string credentialId);
        Task<int> GetEffectiveSessionLifetimeAsync();
        Task<bool> CanConfigureNfcForCredentialAsync(string credentialId);
        Task RecalculateEffectiveSessionLifetimeAsync();
    }
}
