namespace CyneZa.Communication.DTO
{
    public class EntraIdWorkstationPasswordlessSigningResponse
    {
        /// <summary>
        /// PEM leaf certificate signed by the Valvavan Entra intermediate CA.
        /// </summary>
        public string SignedCertificate { get; set; }

        /// <summary>
        /// PEM CA public chain to install on the Windows authenticator device.
        /// </summary>
        public string CaPublicCertificate { get; set; }
    }
}
