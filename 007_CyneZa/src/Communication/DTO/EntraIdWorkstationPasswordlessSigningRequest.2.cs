namespace CyneZa.Communication.DTO
{
    public class EntraIdWorkstationPasswordlessSigningRequest
    {
        /// <summary>
        /// The PEM-encoded PKCS#10 CSR.
        /// </summary>
        public string CsrPem { get; set; }

        /// <summary>
        /// The Entra ID tenant the certificate targets.
        /// </summary>
        public string TenantId { get; set; }
    }
}
