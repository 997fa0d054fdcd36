/*
 * Registration request that pairs a user, session and verification code with a nested
 * SoftwareVaultInfoDTO; each of the four is marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvavan.SDK.Communication.HES.DTO.MobileClient
{
    public class SoftwareVaultRegisterDTO
    {
        [Required]
        public string UserId { get; set; }

        [Required]
        public string SessionId { get; set; }

        [Required]
        public string VerificationCode { get; set; }

        [Required]
        public SoftwareVaultInfoDTO SoftwareVaultInfo { get; set; }
    }
}
