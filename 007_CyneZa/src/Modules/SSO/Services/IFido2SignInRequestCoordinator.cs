/*
 * Declares one async operation that builds a CyneZa sign-in request from a credential ID,
 * Fido2NetLib assertion options and an origin.
 */
using Fido2NetLib;
using CyneZa.Communication.DTO;

namespace CyneZa.Modules.SSO.Services
{
    public interface IFido2SignInRequestCoordinator
    {
        Task<CyneZaSignInRequest> BuildSignInRequestAndPersistCounterAsync(string credentialId, AssertionOptions options, string origin, CancellationToken cancellationToken = default);
    }
}
