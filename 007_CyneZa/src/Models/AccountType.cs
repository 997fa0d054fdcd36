/*
 * Account kinds with fixed numeric values; None is zero, the enum default.
 */
namespace CyneZa.Models
{
    public enum AccountType
    {
        None = 0,
        Local = 1,
        Domain = 2,
        Microsoft = 3,
        AzureAD = 4
    }
}
