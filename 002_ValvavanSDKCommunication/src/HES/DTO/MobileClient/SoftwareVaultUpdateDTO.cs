/*
 * Update request carrying a verification code and a new vault description, both required; unlike
 * registration it names no user or session.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvavan.SDK.Communication.HES.DTO.MobileClient
{
    public class SoftwareVaultUpdateDTO
    {
        [Required]        
        public string VerificationCode { get; set; }

        [Required]
        public SoftwareVaultInfoDTO SoftwareVaultInfo { get; set; }
    }
}
