/*
 * Pairs a list of SSO account models with a session identifier.
 */
using System.Collections.Generic;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.ViewModels
{
    public record LegacySSOAccountSelectionParams(List<ValvavanSSOAccountModel> SSOAccountInfos, string SessionId);
}
