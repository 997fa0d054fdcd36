/*
 * Pairs a raw FIDO2 assertion response from Fido2NetLib with the stored credential it belongs to.
 * Both values are set once in the constructor and are read-only afterwards.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Models.Fido2
{
    /// <summary>
    /// No null checks are made, so either value may be null if the caller passes null.
    /// </summary>
    public class Fido2AssertionResponse
    {
        public AuthenticatorAssertionRawResponse AssertionRawResponse { get; }

        public AuthenticatorFido2Credential AuthenticatorFido2Credential { get; }

        public Fido2AssertionResponse(AuthenticatorAssertionRawResponse assertionRawResponse, 
            AuthenticatorFido2Credential authenticatorFido2Credential)
        {
            AssertionRawResponse = assertionRawResponse;
            AuthenticatorFido2Credential = authenticatorFido2Credential;
        }
    }
}
