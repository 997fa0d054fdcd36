/*
 * Pairs a raw FIDO2 attestation response from Fido2NetLib with the credential created for it. Both
 * values are set once in the constructor and are read-only afterwards.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Models.Fido2
{
    /// <summary>
    /// No null checks are made, so either value may be null if the caller passes null.
    /// </summary>
    public class Fido2AttestationResponse
    {
        public AuthenticatorAttestationRawResponse AttestationRawResponse { get; }

        public AuthenticatorFido2Credential AuthenticatorFido2Credential { get; }

        public Fido2AttestationResponse(AuthenticatorAttestationRawResponse attestationRawResponse, 
            AuthenticatorFido2Credential authenticatorFido2Credential)
        {
            AttestationRawResponse = attestationRawResponse;
            AuthenticatorFido2Credential = authenticatorFido2Credential;
        }
    }
}
