/*
 * Holds the signed certificate together with the CA's public certificate.
 */
namespace CyneZa.Communication.DTO
{
    public class EntraIdWorkstationPasswordlessSigningResponse
    {
        public string SignedCertificate { get; set; }
        public string CaPublicCertificate { get; set; }
    }
}
