namespace CyneZa.Modules.SsoAccounts.Models;

/// <summary>
/// Same fields as ValvavanSSOAccountModel, without the creation and last logon times.
/// </summary>
public class ValvavanSSOAccountParameters
{
    public string Id { get; set; }
    public string UserId {get; set;}
    public string UserName {get; set;}
    public string ServerUrl {get; set;}
    public string SwVaultId {get; set;}
}
