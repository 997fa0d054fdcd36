/*
 * Carries the stored security-key credentials, assertion options, URL and request Id passed when
 * choosing an account for a login.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;
using CyneZa.Modules.SSO.Models;
using System.Collections.Generic;

namespace CyneZa.ViewModels
{
    public record SSOAccountSelectionParams(List<AuthenticatorFido2Credential> AuthenticatorFido2Credentials, AssertionOptions AssertionOptions, string Url, string RequestId);
}
