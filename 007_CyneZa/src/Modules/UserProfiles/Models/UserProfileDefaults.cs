using CyneZa.Infrastructure.Entities;
using DTO = CyneZa.Communication.DTO;

namespace CyneZa.Modules.UserProfiles.Models
{
    /// <summary>
    /// Default values for user profile settings.
    /// </summary>
    public static class UserProfileDefaults
    {
        /// <summary>
        /// Default value for SSO accounts management (disabled for security).
        /// </summary>
        public const bool DefaultIsSsoAccountsManagementEnabled = false;

        /// <summary>
        /// Default value for NFC configuration (disabled).
        /// </summary>
        public const bool DefaultCanConfigureNfc = false;

        /// <summary>
        /// Default value for application authorization session lifetime in seconds.
        /// </summary>
        public const int DefaultAppAuthSessionLifetime = 30;

        /// <summary>
        /// Default value for Console Admin SSO accounts management (enabled).
        /// </summary>
        public const bool AdminDefaultIsSsoAccountsManagementEnabled = true;

        /// <summary>
        /// Default value for Console Admin NFC configuration (disabled).
        /// </summary>
        public const bool AdminDefaultCanConfigureNfc = false;

        /// <summary>
        /// Default value for Console Admin application authorization session lifetime in seconds.
        /// </summary>
        public const int AdminDefaultAppAuthSessionLifetime = 30;

        /// <summary>
        /// Creates a default UserProfile entity for a credential.
        /// </summary>
        /// <param name="fido2CredentialId">The FIDO2 credential ID.</param>
        /// <returns>A new UserProfile entity with default values.</returns>
        public static UserProfile GetDefaultProfile(string fido2CredentialId)
        {
            if (string.IsNullOrWhiteSpace(fido2CredentialId))
                throw new ArgumentException("FIDO2 Credential ID cannot be null or empty", nameof(fido2CredentialId));

            return new UserProfile
            {
                Fido2CredentialId = fido2CredentialId,
                IsSsoAccountsManagementEnabled = DefaultIsSsoAccountsManagementEnabled,
                CanConfigureNfc = DefaultCanConfigureNfc,
                AppAuthSessionLifetime = DefaultAppAuthSessionLifetime,
                LastSyncedAt = DateTime.UtcNow,
                IsDefault = true
            };
        }

        /// <summary>
        /// Creates an admin default UserProfile entity for a Console Admin credential.
        /// </summary>
        /// <param name="fido2CredentialId">The FIDO2 credential ID for the Console Admin.</param>
        /// <returns>A new UserProfile entity with admin default values.</returns>
        public static UserProfile GetAdminDefaultProfile(string fido2CredentialId)
        {
            if (string.IsNullOrWhiteSpace(fido2CredentialId))
                throw new ArgumentException("FIDO2 Credential ID cannot be null or empty", nameof(fido2CredentialId));

            return new UserProfile
            {
                Fido2CredentialId = fido2CredentialId,
                IsSsoAccountsManagementEnabled = AdminDefaultIsSsoAccountsManagementEnabled,
                CanConfigureNfc = AdminDefaultCanConfigureNfc,
                AppAuthSessionLifetime = AdminDefaultAppAuthSessionLifetime,
                LastSyncedAt = DateTime.UtcNow,
                IsDefault = false
            };
        }

        /// <summary>
        /// Creates a DTO with default values.
        /// </summary>
        /// <returns>A new UserProfile DTO with default values.</returns>
        public static DTO.UserProfile GetDefaultProfileDto()
        {
            return new DTO.UserProfile
            {
                IsSsoAccountsManagementEnabled = DefaultIsSsoAccountsManagementEnabled,
                CanConfigureNfc = DefaultCanConfigureNfc,
                AppAuthSessionLifetime = DefaultAppAuthSessionLifetime
            };
        }
    }
}
