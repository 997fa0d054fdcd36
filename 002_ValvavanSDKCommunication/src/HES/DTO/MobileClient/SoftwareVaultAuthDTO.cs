/*
 * Request body naming a user, session and software vault; the three [Required] fields fail
 * DataAnnotations validation when null or empty, while VerificationCode is optional and obsolete.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvavan.SDK.Communication.HES.DTO.MobileClient
{
    public class SoftwareVaultAuthDTO
    {
        [Required]
        public string UserId { get; set; }

        [Required]
        public string SessionId { get; set; }

        [Required]
        public string SoftwareVaultId { get; set; }

        [System.Obsolete("Use new server authorization")]
        public string VerificationCode { get; set; }
    }
}
