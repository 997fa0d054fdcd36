/*
 * Combines V4 security-key credentials and V3 Valvavan accounts for one account choice during a
 * security-key login.
 */
using Fido2NetLib;
using CyneZa.Infrastructure.Entities;
using CyneZa.Modules.SSO.Models;
using System.Collections.Generic;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// ReturnToBrowser defaults to false when the caller omits it.
    /// </summary>
    public record UnifiedSSOAccountSelectionParams(
        List<AuthenticatorFido2Credential> V4Credentials,
        List<ValvavanSSOAccountModel> V3Accounts,
        AssertionOptions AssertionOptions,
        string Url,
        string RequestId,
        bool ReturnToBrowser = false);
}
