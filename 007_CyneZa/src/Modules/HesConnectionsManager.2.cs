/*
 * Keeps one live HES server connection per SSO account id: it creates and starts the connection
 * the first time an account asks for it and hands back the same instance after that. The
 * connections sit in a concurrent dictionary, and an entry is removed when the server interrupts
 * that connection, when the account's connection is removed, or when all connections are cleared.
 * When a new connection is stored, the device details held by the server vault are updated if they
 * differ from the copy cached for that account. Messengers are thin wrappers built on top of the
 * shared connection.
 */
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules.SSO.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace CyneZa.Modules
{
    public class HesConnectionsManager : IHesConnectionsManager
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly IDiagnosticService _diagnosticService;
        private readonly ILogger<HesConnectionsManager> _logger;
        /// <summary>
        /// Keyed by the SSO account Id, not by the server URL, so two accounts on the same server
        /// get separate connections.
        /// </summary>
        private readonly ConcurrentDictionary<string, HesMobileConnection> _connections = new();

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
            // Fast path: an existing connection is returned as it is, without being restarted and
            // without a phone-info check.
            if (_connections.TryGetValue(ssoAccountModel.Id, out var connection))
            {
                return connection;
            }

            _logger.LogInformation("Started creation of connection to HES with address " +
                                    $"{ssoAccountModel.ServerUrl}");

            var authTokenProvider = _serviceProvider.GetService<IHesAuthTokenProvider>();
            var currentConnectionLogger = _serviceProvider.GetService<ILogger<HesMobileConnection>>();

            var newConnection = new HesMobileConnection(authTokenProvider!, _diagnosticService, currentConnectionLogger);

            newConnection.Initialize(ssoAccountModel.ServerUrl, ssoAccountModel);

            // The connection is started before it is put in the dictionary, so two concurrent
            // callers for the same account can each build and start one.
            await newConnection.Start();

            newConnection.ConnectionInterruptedByServer += ConnectionInterruptedByServer;

            // GetOrAdd keeps whichever connection was stored first. A caller that lost that race
            // detaches its handler, clears its own connection and returns the stored one, so each
            // account has exactly one connection in use and only the winning caller updates the
            // phone info.
            var storedConnection = _connections.GetOrAdd(ssoAccountModel.Id, newConnection);
            if (!ReferenceEquals(storedConnection, newConnection))
            {
                newConnection.ConnectionInterruptedByServer -= ConnectionInterruptedByServer;
                await newConnection.Clear();
                return storedConnection;
            }

            // The cache key is the phone-info constant, an underscore and the account id, so each
            // account keeps its own copy of the last device details sent.
            var key = $"{Defines.PHONE_INFO_CACHE}_{ssoAccountModel.Id}";
            await UpdatePhoneInfo(newConnection, key, ssoAccountModel.SwVaultId);

            return newConnection;
        }

        /// <summary>
        /// The event passes the account id of the connection the server dropped; removing that
        /// entry makes the next GetHesConnection call build a new connection.
        /// </summary>
        private void ConnectionInterruptedByServer(object? sender, string sSOAccountId)
        {
            _connections.TryRemove(sSOAccountId, out _);
        }

        public async Task RemoveAllConnections()
        {
            // Works on a snapshot of the entries, so the loop is not affected by connections that
            // are added or removed while it runs.
            var connectionsToRemove = _connections.ToArray();
            foreach (var connectionKeyPair in connectionsToRemove)
            {
                try
                {
                    await connectionKeyPair.Value.Clear();
                    // Removes the entry only if the key still points to this same connection; if
                    // Clear throws, the error is logged and the entry stays in the dictionary.
                    _connections.TryRemove(connectionKeyPair);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while stopping HesMobileConnection with ssoAccount id " + connectionKeyPair.Key);
                }
            }

            _logger.LogInformation("Stopped and removed all connections");
        }

        /// <summary>
        /// The serverAddress is used only in the log message; the lookup is done purely by
        /// ssoAccountId.
        /// </summary>
        public async Task RemoveConnection(string serverAddress, string ssoAccountId)
        {
            if (_connections.TryGetValue(ssoAccountId, out HesMobileConnection? conn)
                && conn.SSOAccountId == ssoAccountId)
            {
                await conn.Clear();
                _connections.TryRemove(ssoAccountId, out _);
                _logger.LogInformation("Stopped and removed connection for " + serverAddress);
            }
        }

        public async Task<IHesMessenger> GetServerMessenger(ValvavanSSOAccountModel ssoAccountModel)
        {
            var connection = await GetHesConnection(ssoAccountModel);
            if (connection == null)
                throw new ArgumentException("Can't get server connection with such address " + ssoAccountModel.ServerUrl);

            // create HesMessenger
            var messanger = new HesMessenger(connection);
            return messanger;
        }

        /// <summary>
        /// Check if phone info was changed and update it on the Server SW Vault
        /// </summary>
        /// <param name="hesMobileConnection">HES connection</param>
        /// <param name="key"> cache key </param>
        /// <param name="swVaultId">Id of the SW Vault in HES</param>
        private async Task UpdatePhoneInfo(HesMobileConnection hesMobileConnection, string key, string swVaultId)
        {
            var oldPhoneInfo = _phoneInfoService.GetCachedPhoneInfo(key);
            var currentPhoneInfo = _phoneInfoService.GetFullInfo();

            // The server is contacted only when the current details differ from the cached ones.
            if (!currentPhoneInfo.Equals(oldPhoneInfo))
            {
                await hesMobileConnection.UpdateSoftwareVaultInfo(swVaultId, currentPhoneInfo.Model, currentPhoneInfo.CurrentAppVersion, currentPhoneInfo.OsVersion);
                // The cache is written only after the server update has finished, so if the update
                // throws, the next new connection for this account tries it again.
                _phoneInfoService.CachePhoneInfo(currentPhoneInfo, key);
            }
        }
    }
}
