using CyneZa.Communication.DTO;
using Fido2NetLib;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;

namespace CyneZa.Communication
{
    /// <summary>
    /// The requests HesApiRequests sends: software vault registration and token, and the FIDO2
    /// sign-up and sign-in steps.
    /// </summary>
    public interface IHesApiRequests
    {
        Task<bool> RegisterSoftwareVaultRequest(string serverUrl, SoftwareVaultRegisterDTO softwareVaultRegisterDto);
        Task<string> GetChallengeRequest(string serverUrl);
        Task<string> GetTokenRequest(string serverUrl, TokenCredentialsDTO tokenCredentialsDTO);
        Task<CredentialCreateOptions> GetSignUpOptionsRequest(string serverUrl, string token);
        Task<bool> Fido2SignUpRequest(string serverUrl, string token, string jsonRequest);
        Task<AssertionOptions> GetSignInOptionsRequest(string serverUrl, string token);
        Task<bool> Fido2SignInRequest(string serverUrl, string token, CyneZaSignInRequest request, CancellationToken cancellationToken = default);
    }
}
