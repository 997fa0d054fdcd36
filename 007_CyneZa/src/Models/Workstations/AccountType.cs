/*
 * Workstation account kinds; None is 0, the default for an unset value.
 */
namespace CyneZa.Models.Workstations;

public enum AccountType
{
    None = 0,
    Local = 1,
    Domain = 2,
    Microsoft = 3,
    AzureAD = 4
}
