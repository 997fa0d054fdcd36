/*
 * Gets or creates a SignalR connection for each server URL and SSO account id pair, and stops one
 * by that same pair.
 */
using CyneZa.Communication;
using CyneZa.Modules.SSO.Models;

namespace CyneZa.Interfaces.Services;

public interface ISignalRConnectionService
{
    Task<SignalRClientConnection> GetOrCreateSignalRConnection(string serverUrl, string sSOAccountId);
    Task StopSignalRConnection(string serverAddress, string sSOAccountId);
}
