using CyneZa.DAL.Entities;

namespace CyneZa.Modules.SsoAccounts.Models;

/// <summary>
/// Copies the fields of a stored ValvavanSSOAccount. The model keeps no reference to the entity it
/// was built from.
/// </summary>
public class ValvavanSSOAccountModel
{
    public string Id { get; set; }
    public string UserId {get; set;}
    public string UserName {get; set;}
    public string ServerUrl {get; set;}
    public string SwVaultId {get; set;}
    public DateTime CreatedDateTime { get; set; }
    public DateTime LastLogonDateTime { get; set; }
    
    public ValvavanSSOAccountModel(ValvavanSSOAccount valvavanSSOAccount)
    {
        Id = valvavanSSOAccount.Id;
        UserId = valvavanSSOAccount.UserId;
        UserName = valvavanSSOAccount.UserName;
        ServerUrl = valvavanSSOAccount.ServerUrl;
        SwVaultId = valvavanSSOAccount.SwVaultId;
        LastLogonDateTime = valvavanSSOAccount.LastLogonDateTime;
        CreatedDateTime = valvavanSSOAccount.CreatedDateTime;
    }
}
