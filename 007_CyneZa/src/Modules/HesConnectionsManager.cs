/*
 * Keeps at most one cached HesMobileConnection per SSO account id, creating and starting it on
 * first request and reusing it afterwards. A new connection is subscribed to the server
 * interruption event, which drops it from the cache, and gets a SharedMessagesHandler. Once it
 * wins its place in the cache, the phone details are sent to the server if they differ from those
 * cached. GetServerMessenger wraps the cached connection for callers, and the remove methods clear
 * connections before dropping them.
 */
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Infrastructure;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace CyneZa.Modules
{
    public class HesConnectionsManager : IHesConnectionsManager
    {
        /// <summary>
        /// Keyed by SSO account id, not by server URL, so two accounts on one server get separate
        /// connections.
        /// </summary>
        private readonly ConcurrentDictionary<string, HesMobileConnection> _connections
            = new ConcurrentDictionary<string, HesMobileConnection>();

        private readonly IServiceProvider _serviceProvider;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<HesConnectionsManager> _logger;

        public HesConnectionsManager(IServiceProvider serviceProvider,
                                     IPhoneInfoService phoneInfoService,
                                     IDiagnosticService diagnosticService,
                                     ILogger<HesConnectionsManager> logger)
        {
            _serviceProvider = serviceProvider;
            _phoneInfoService = phoneInfoService;
            _diagnosticService = diagnosticService;
            _logger = logger;
        }

        public async Task<HesMobileConnection> GetHesConnection(ValvavanSSOAccountModel ssoAccountModel)
        {
            // Fast path: a cached connection is returned as is, without restarting it or
            // refreshing phone info.
            if (_connections.TryGetValue(ssoAccountModel.Id, out HesMobileConnection connection))
            {
                return connection;
            }

            _logger.LogInformation("Started creation of connection to HES with address " + ssoAccountModel.ServerUrl);
            var tokenProvider = _serviceProvider.GetService<IHesAuthTokenProvider>();
            var logger = _serviceProvider.GetService<ILogger<HesMobileConnection>>();
            var newConnection = new HesMobileConnection(tokenProvider, _diagnosticService, logger);
            newConnection.Initialize(ssoAccountModel.ServerUrl, ssoAccountModel);
            await newConnection.Start(null);

            newConnection.ConnectionInterruptedByServer += ConnectionInterruptedByServer;
            // Messages the server pushes on this connection (a VSC disabled at the workstation).
            ActivatorUtilities.CreateInstance<SharedMessagesHandler>(_serviceProvider, new HesMessenger(newConnection)).Initialize();

            // Two callers can build a connection for the same id at once, and only the first
            // TryAdd wins. The loser unsubscribes, clears its own connection and recurses. The
            // recursion returns the winner's connection, or builds again if that one was removed
            // in between.
            if (!_connections.TryAdd(ssoAccountModel.Id, newConnection))
            {
                newConnection.ConnectionInterruptedByServer -= ConnectionInterruptedByServer;
                await newConnection.Clear();
                return await GetHesConnection(ssoAccountModel);
            }
            // Per-account key. For example, account id "7" gives Defines.PHONE_INFO_CACHE followed
            // by "_7", so each account tracks separately what was last sent.
            var phoneInfoCacheKey = Defines.PHONE_INFO_CACHE + "_" + ssoAccountModel.Id;
            await UpdatePhoneInfo(newConnection, phoneInfoCacheKey, ssoAccountModel.SwVaultId);
            return newConnection;
        }

        private void ConnectionInterruptedByServer(object sender, string sSOAccountId)
        {   
            // Only drops the entry and does not clear the connection. The next GetHesConnection
            // for that account builds a fresh one.
            _connections.TryRemove(sSOAccountId, out _);
        }

        public async Task RemoveAllConnections()
        {
            // Iterates over a snapshot, so entries can be removed while looping.
            var removingConnections = _connections.ToArray();

            foreach (var connectionKeyPair in removingConnections)
            {
                try
                {
                    await connectionKeyPair.Value.Clear();
                    // The key-value overload removes the entry only if the key still maps to this
                    // value, so a connection added meanwhile stays. If Clear throws, the entry is
                    // kept and the loop moves on.
                    _ = _connections.TryRemove(connectionKeyPair);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while stopping HesMobileConnection with ssoAccount id " + connectionKeyPair.Key);
                }
            }

            _logger.LogInformation("Stopped and removed all connections");
        }

        public async Task RemoveConnection(string serverAddress, string ssoAccountId)
        {
            if(_connections.TryGetValue(ssoAccountId, out HesMobileConnection removingConnection))
            {
                // Checks that the cached connection reports the same account id before clearing
                // it. serverAddress is used only in the log message.
                if(removingConnection.SSOAccountId == ssoAccountId)
                {
                    await removingConnection.Clear();
                    _ = _connections.TryRemove(ssoAccountId, out _);
                    _logger.LogInformation("Stopped and removed connection for " + serverAddress);
                }
            }
        }

        public async Task<IHesMessenger> GetServerMessenger(ValvavanSSOAccountModel ssoAccountModel)
        {
            var hesConnection = await GetHesConnection(ssoAccountModel);

            if (hesConnection == null)
            {
                throw new ArgumentException("Can't get server connection with such address " + ssoAccountModel.ServerUrl);
            }

            // Each call creates a new messenger around the shared cached connection.
            return new HesMessenger(hesConnection);
        }

        private async Task UpdatePhoneInfo(HesMobileConnection hesMobileConnection, string key, string swVaultId)
        {
            var cachedPhoneInfo = _phoneInfoService.GetCachedPhoneInfo(key);
            var currentPhoneInfo = _phoneInfoService.GetFullInfo();

            // The server is updated only when the details changed. Caching comes after the update,
            // so if the update throws, the old cache stays and the next new connection retries.
            if (!currentPhoneInfo.Equals(cachedPhoneInfo))
            {
                await hesMobileConnection.UpdateSoftwareVaultInfo(swVaultId,
                                                                  currentPhoneInfo.Model,
                                                                  currentPhoneInfo.CurrentAppVersion,
                                                                  currentPhoneInfo.OsVersion);
                _phoneInfoService.CachePhoneInfo(currentPhoneInfo, key);
            }
        }
    }
}
