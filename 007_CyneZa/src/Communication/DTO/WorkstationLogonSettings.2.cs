/*
 * Carries workstation logon settings as three strings; with no JsonPropertyName attributes, their
 * JSON keys follow the serializer's naming rules.
 */
namespace CyneZa.Communication.DTO
{
    public class WorkstationLogonSettings
    {
        public string CspName { get; set; }

        public string CertificateConfig { get; set; }

        public string CertificateTemplateId { get; set; }
    }
}
