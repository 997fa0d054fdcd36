/*
 * Maps server-side domain strings and login types onto the app's AccountType, using None for
 * anything not listed.
 */
using CyneZa.Communication.DTO.ServerTasks;
using CyneZa.Models.Workstations;

namespace CyneZa.Utils
{
    internal static class ServerDomainTypesConverter
    {
        public static AccountType ConvertDomainTypeToAccountType(string domainType)
        {
            // Matching is exact and case-sensitive, so "Entra_ID" or a null string falls through
            // to AccountType.None.
            return domainType switch
            {
                "entra_id" => AccountType.AzureAD,
                "active_directory" => AccountType.Domain,
                _ => AccountType.None
            };
        }

        public static AccountType ConvertLoginTypeToAccountType(LoginType loginType)
        {
            return loginType switch
            {
                LoginType.Local => AccountType.Local,
                LoginType.ActiveDirectory => AccountType.Domain,
                LoginType.EntraId => AccountType.AzureAD,
                LoginType.Microsoft => AccountType.Microsoft,
                _ => AccountType.None
            };
        }
    }
}
