/*
 * Maps server-side domain type strings and LoginType values onto the app's AccountType. Any
 * unmatched input becomes AccountType.None.
 */
using CyneZa.Communication.DTO.ServerTasks;
using CyneZa.Models.Workstations;

namespace CyneZa.Utils
{
    internal static class ServerDomainTypesConverter
    {
        public static AccountType ConvertDomainTypeToAccountType(string domainType)
        {
            // The comparison is exact and case-sensitive, so "Entra_ID" maps to None.
            return domainType switch
            {
                "entra_id" => AccountType.AzureAD,
                "active_directory" => AccountType.Domain,
                _ => AccountType.None,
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
                _ => AccountType.None,
            };
        }
    }
}
