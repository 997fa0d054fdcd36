using DTO = CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.UserProfiles
{
    /// <summary>
    /// Extension methods for mapping between UserProfile DTO and Entity models.
    /// </summary>
    public static class UserProfileExtensions
    {
        /// <summary>
        /// Converts a DTO UserProfile to Entity UserProfile.
        /// </summary>
        /// <param name="dto">The DTO to convert.</param>
        /// <param name="fido2CredentialId">The FIDO2 credential ID to associate with this profile.</param>
        /// <returns>Entity UserProfile with values from DTO.</returns>
        public static UserProfile ToEntity(this DTO.UserProfile dto, string fido2CredentialId)
        {
            if (dto == null)
                throw new ArgumentNullException(nameof(dto));

            if (string.IsNullOrWhiteSpace(fido2CredentialId))
                throw new ArgumentException("FIDO2 Credential ID cannot be null or empty", nameof(fido2CredentialId));

            ValidateProfile(dto);

            return new UserProfile
            {
                Fido2CredentialId = fido2CredentialId,
                IsSsoAccountsManagementEnabled = dto.IsSsoAccountsManagementEnabled,
                CanConfigureNfc = dto.CanConfigureNfc,
                AppAuthSessionLifetime = dto.AppAuthSessionLifetime,
                LastSyncedAt = DateTime.UtcNow,
                IsDefault = false
            };
        }

        /// <summary>
        /// Updates an existing Entity UserProfile from a DTO.
        /// </summary>
        /// <param name="entity">The existing entity to update.</param>
        /// <param name="dto">The DTO with new values.</param>
        public static void UpdateFromDto(this UserProfile entity, DTO.UserProfile dto)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            if (dto == null)
                throw new ArgumentNullException(nameof(dto));

            ValidateProfile(dto);

            entity.IsSsoAccountsManagementEnabled = dto.IsSsoAccountsManagementEnabled;
            entity.CanConfigureNfc = dto.CanConfigureNfc;
            entity.AppAuthSessionLifetime = dto.AppAuthSessionLifetime;
            entity.LastSyncedAt = DateTime.UtcNow;
            entity.IsDefault = false;
        }

        /// <summary>
        /// Converts an Entity UserProfile to DTO.
        /// </summary>
        /// <param name="entity">The entity to convert.</param>
        /// <returns>DTO with values from entity.</returns>
        public static DTO.UserProfile ToDto(this UserProfile entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            return new DTO.UserProfile
            {
                IsSsoAccountsManagementEnabled = entity.IsSsoAccountsManagementEnabled,
                CanConfigureNfc = entity.CanConfigureNfc,
                AppAuthSessionLifetime = entity.AppAuthSessionLifetime
            };
        }

        /// <summary>
        /// Validates a UserProfile DTO according to business rules.
        /// </summary>
        /// <param name="profile">The profile to validate.</param>
        /// <exception cref="ArgumentNullException">Thrown if profile is null.</exception>
        /// <exception cref="ArgumentException">Thrown if profile is invalid.</exception>
        public static void ValidateProfile(DTO.UserProfile profile)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));

            if (profile.AppAuthSessionLifetime < 0)
            {
                throw new ArgumentException(
                    $"AppAuthSessionLifetime must be greater than 0, but was {profile.AppAuthSessionLifetime}",
                    nameof(profile));
            }
        }
    }
}
