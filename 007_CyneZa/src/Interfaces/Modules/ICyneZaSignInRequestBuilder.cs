/*
 * Declares a contract that builds a sign-in request from FIDO2 assertion options, a stored
 * authenticator credential and a server address.
 */
using Fido2NetLib;
using CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Interfaces.Modules
{
    public interface ICyneZaSignInRequestBuilder
    {
        CyneZaSignInRequest Build(AssertionOptions options, AuthenticatorFido2Credential authenticatorFido2Credential, string serverAddress);
    }
}
