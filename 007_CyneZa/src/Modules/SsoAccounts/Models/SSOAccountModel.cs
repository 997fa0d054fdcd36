namespace CyneZa.Modules.SsoAccounts.Models;

public class SSOAccountModel
{
    public string Id { get; set; }
    public string ServerName { get; set; }
    public string UserName { get; set; }
    public DateTime CreatedDateTime { get; set; }
    public DateTime LastLogonDateTime { get; set; }
    /// <summary>
    /// Chooses the deletion path: Valvavan store when true, FIDO2 store otherwise.
    /// </summary>
    public bool IsValvavanSSOAccount { get; set; }
}
