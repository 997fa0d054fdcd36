/*
 * Declares two token-provider contracts: one set up with a server address and credentials id that
 * can also read a role, and one set up from a ValvavanSSOAccountModel.
 */
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Communication.Authorization;

public interface IAuthTokenProvider
{
    void Initialize(string serverAddress, string authCredentialsId);
    Task<string> GetToken();
    void Revoke(string? rejectedToken = null);
    Task<string> GetRoleFromToken();
    bool IsConsoleAdmin();
}

public interface IHesAuthTokenProvider
{
    void Initialize(string serverAddress, ValvavanSSOAccountModel ssoAccountModel);
    Task<string> GetToken();
    void Revoke();
}
