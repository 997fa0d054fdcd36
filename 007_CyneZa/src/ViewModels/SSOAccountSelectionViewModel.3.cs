/*
 * Parameter records for selecting an SSO account to answer a FIDO2 assertion request from
 * Fido2NetLib.
 */
using System.Collections.Generic;
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.ViewModels
{
    public record SSOAccountSelectionParams(
    List<AuthenticatorFido2Credential> AuthenticatorFido2Credentials,
    AssertionOptions AssertionOptions,
    string Url,
    string RequestId);

    /// <summary>
    /// Carries two account lists at once, V4 credentials and V3 accounts. ReturnToBrowser is false
    /// when omitted.
    /// </summary>
    public record UnifiedSSOAccountSelectionParams(
        List<AuthenticatorFido2Credential> V4Credentials,
        List<ValvavanSSOAccountModel> V3Accounts,
        AssertionOptions AssertionOptions,
        string Url,
        string RequestId,
        bool ReturnToBrowser = false);
}
