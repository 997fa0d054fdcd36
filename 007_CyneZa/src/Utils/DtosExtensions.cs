/*
 * Builds copies of registration and token DTOs for logging, so that secrets are shortened to their
 * last few characters. The DTO passed in is never changed, and fields that are not copied keep
 * their defaults in the copy.
 */
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;

namespace CyneZa.Utils
{
    internal static class DtosExtensions
    {
        public static SoftwareVaultRegisterDTO GetLoggingObject(this SoftwareVaultRegisterDTO softwareVaultRegisterDTO)
        {
            // Session, user and vault info fields are copied as they are, into a new
            // SoftwareVaultInfoDTO.
            var copy = new SoftwareVaultRegisterDTO
            {
                SessionId = softwareVaultRegisterDTO.SessionId,
                UserId = softwareVaultRegisterDTO.UserId,
                SoftwareVaultInfo = new SoftwareVaultInfoDTO
                {
                    ClientAppVersion = softwareVaultRegisterDTO.SoftwareVaultInfo.ClientAppVersion,
                    Id = softwareVaultRegisterDTO.SoftwareVaultInfo.Id,
                    Model = softwareVaultRegisterDTO.SoftwareVaultInfo.Model,
                    OS = softwareVaultRegisterDTO.SoftwareVaultInfo.OS
                }
            };

            // The verification code becomes "****" plus its last two characters, so "834512" is
            // logged as "****12". A null or empty code is left unset in the copy.
            if (!string.IsNullOrEmpty(softwareVaultRegisterDTO.VerificationCode))
                copy.VerificationCode = $"****{softwareVaultRegisterDTO.VerificationCode.Substring(softwareVaultRegisterDTO.VerificationCode.Length - 2)}";

            // Only the last six characters of the public key are kept, after "...".
            if (!string.IsNullOrEmpty(softwareVaultRegisterDTO.SoftwareVaultInfo.RSAPublicKey))
                copy.SoftwareVaultInfo.RSAPublicKey = $"...{softwareVaultRegisterDTO.SoftwareVaultInfo.RSAPublicKey.Substring(softwareVaultRegisterDTO.SoftwareVaultInfo.RSAPublicKey.Length - 6)}";

            return copy;
        }

        public static TokenCredentialsDTO GetLoggingObject(this TokenCredentialsDTO tokenCredentialsDTO)
        {
            // Besides RecipientId, the copy carries only the shortened challenge and signature.
            var copy = new TokenCredentialsDTO
            {
                RecipientId = tokenCredentialsDTO.RecipientId
            };

            // The challenge and the signature each become "..." plus their last six characters.
            // Null or empty values stay unset.
            if (!string.IsNullOrEmpty(tokenCredentialsDTO.TokenChallenge))
                copy.TokenChallenge = $"...{tokenCredentialsDTO.TokenChallenge.Substring(tokenCredentialsDTO.TokenChallenge.Length - 6)}";

            if (!string.IsNullOrEmpty(tokenCredentialsDTO.Signature))
                copy.Signature = $"...{tokenCredentialsDTO.Signature.Substring(tokenCredentialsDTO.Signature.Length - 6)}";

            return copy;
        }
    }
}
