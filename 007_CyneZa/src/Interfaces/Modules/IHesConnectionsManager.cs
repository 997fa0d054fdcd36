/*
 * Hands out connections and messengers per ValvavanSSOAccountModel, and removes a single one by
 * server address plus SSO account id, or removes all of them.
 */
using CyneZa.Communication;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Interfaces.Modules;

public interface IHesConnectionsManager
{
    Task<HesMobileConnection> GetHesConnection(ValvavanSSOAccountModel ssoAccountModel);
    Task<IHesMessenger> GetServerMessenger(ValvavanSSOAccountModel ssoAccountModel);
    Task RemoveAllConnections();
    Task RemoveConnection(string serverAddress, string ssoAccountId);
}
