/*
 * Carries a PEM-encoded certificate signing request and its tenant id.
 */
namespace CyneZa.Communication.DTO
{
    public class EntraIdWorkstationPasswordlessSigningRequest
    {
        public string CsrPem { get; set; }
        public string TenantId { get; set; }
    }
}
