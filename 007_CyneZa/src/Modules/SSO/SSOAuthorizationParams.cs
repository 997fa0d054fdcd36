/*
 * Carries the FIDO2 assertion options, the credential, the server URL and the request id for one
 * SSO sign-in.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.SSO;

public record SSOAuthorizationParams(
    AssertionOptions AssertionOptions,
    AuthenticatorFido2Credential AuthenticatorFido2Credential,
    string Url,
    string RequestId,
    bool ReturnToBrowser = false);
