/*
 * Bundles what one SSO sign-in needs: assertion options, the stored credential, server URL,
 * request id, and whether to return to the browser.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;

namespace CyneZa.Modules.SSO;

public record SSOAuthorizationParams(AssertionOptions AssertionOptions,
                                     AuthenticatorFido2Credential AuthenticatorFido2Credential,
                                     string Url,
                                     string RequestId,
                                     bool ReturnToBrowser = false);
