/*
 * Builds the sign-in request an authenticator sends to the server. The FIDO2 helper turns the
 * server's assertion options and the stored credential into a signed assertion. The phone info
 * service adds the device model and the OS with its version, and MAUI version tracking adds the
 * app version.
 */
using Fido2NetLib;
using CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Modules
{
    /// <summary>
    /// Builds CyneZa sign-in request for a specific platform.
    /// </summary>
    public class CyneZaSignInRequestBuilder : ICyneZaSignInRequestBuilder
    {
        readonly Fido2AuthenticationHelper _fido2AuthenticationHelper;
        readonly IAuthenticatorFido2CredentialsService _fido2CredentialsService;
        readonly IPhoneInfoService _phoneInfoService;

        public CyneZaSignInRequestBuilder(Fido2AuthenticationHelper fido2AuthenticationHelper,
                                                       IAuthenticatorFido2CredentialsService fido2CredentialsService,
                                                       IPhoneInfoService phoneInfoService)
        {
            _fido2AuthenticationHelper = fido2AuthenticationHelper;
            _fido2CredentialsService = fido2CredentialsService;
            _phoneInfoService = phoneInfoService;
        }

        /// <summary>
        /// Build makes no server call of its own and only assembles the request object, so sending
        /// it and handling the reply are up to the caller.
        /// </summary>
        public CyneZaSignInRequest Build(AssertionOptions options, AuthenticatorFido2Credential authenticatorFido2Credential, string serverAddress)
        {
            // The server address goes to the helper together with the options and the credential.
            // Only the raw assertion response from the helper's result is copied into the request.
            var response = _fido2AuthenticationHelper.GetAssertionResponse(options, authenticatorFido2Credential, serverAddress);

            string deviceModel = _phoneInfoService.GetDeviceModel();
            string osName = _phoneInfoService.GetOsWithVersion();
            string appVersion = VersionTracking.CurrentVersion;

            var authenticatorSignInRequest = new CyneZaSignInRequest
            {
                AssertionResponse = response.AssertionRawResponse,
                ClientAppVersion = appVersion,
                Model = deviceModel,
                OS = osName
            };

            return authenticatorSignInRequest;
        }
    }
}
