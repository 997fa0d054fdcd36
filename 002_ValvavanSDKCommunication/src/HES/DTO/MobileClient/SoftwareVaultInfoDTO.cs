/*
 * Describes a software vault by id, model, client app version and OS, each marked required;
 * RSAPublicKey is the only field that may be left unset.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvavan.SDK.Communication.HES.DTO.MobileClient
{
    public class SoftwareVaultInfoDTO
    {
        [Required]
        public string Id { get; set; }

        [Required]
        public string Model { get; set; }

        [Required]
        public string ClientAppVersion { get; set; }

        [Required]
        public string OS { get; set; }

        public string RSAPublicKey { get; set; }
    }
}
