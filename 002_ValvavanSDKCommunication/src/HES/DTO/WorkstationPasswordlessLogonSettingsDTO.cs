/*
 * Certificate settings for passwordless logon: a template id, a cryptographic service provider
 * name and a configuration string.
 */
namespace Valvavan.SDK.Communication.HES.DTO
{
    public class WorkstationPasswordlessLogonSettingsDTO
    {
        public string CertificateTemplateId { get; set; }
        public string CspName { get; set; }
        public string CertificateConfig { get; set; }
    }
}
