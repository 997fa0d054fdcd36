/*
 * Workstation logon settings with no JSON key attributes, so their wire names follow the
 * serializer's configuration.
 */
using System.Text.Json.Serialization;

namespace CyneZa.Communication.DTO
{
    public class WorkstationLogonSettings
    {
        public string CspName { get; set; }
        public string CertificateConfig { get; set; }
        public string CertificateTemplateId { get; set; }
    }
}
