using System.Net;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Communication.DTO;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Services;
using CyneZa.Modules;
using CyneZa.Modules.SSO.Services;
using CyneZa.Sessions;
using CyneZa.Utils;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.App
{
    public class ServerTasksTests
    {
        [Fact]
        public async Task FailedTasksAreNotAcknowledgedAndTheRestStillRunAfterARetriedFetch()
        {
            var tokens = Fake<IAuthTokenProvider>.Create();
            var issued = 0;
            tokens.Returns["GetToken"] = (Func<object[], object>)(_ => $"jwt{++issued}");
            var services = Fake<IServiceProvider>.Create();
            services.Returns["GetService"] = tokens.Object;
            var credentials = Fake<IAuthenticatorFido2CredentialsService>.Create();
            credentials.Returns["GetFido2Credential"] = new AuthenticatorFido2Credential { Id = "sso1", RpId = "cloud.example" };
            var accounts = Fake<IPasswordBasedWsCredentialsService>.Create();
            var api = Fake<IWebApiClient>.Create();
            var fetches = 0;
            api.Returns["GetServerTasksRequestAsync"] = (Func<object[], object>)(_ => ++fetches == 1
                ? throw new HttpRequestException("expired", null, HttpStatusCode.Unauthorized)
                : new List<ServerTask>
                {
                    new() { Id = "t1", Type = "password_update", Data = "{\"userPrincipalName\":\"bob\",\"encryptedPassword\":\"AAAA\",\"domainType\":\"ldap\"}" },
                    new() { Id = "t2", Type = "sync_account", Data = "{not json" },
                    new() { Id = "t3", Type = "later_type", Data = "{}" },
                });
            var sessions = new DataSessions();
            var executor = new ServerTasksExecutor(accounts.Object, credentials.Object, api.Object, services.Object,
                new RSAKeysHelper(Fake<IDiagnosticService>.Create().Object, NullLogger<RSAKeysHelper>.Instance),
                Fake<INotificationService>.Create().Object, sessions, new CredentialGate(sessions, TimeProvider.System),
                NullLogger<ServerTasksExecutor>.Instance);

            await executor.ExecuteServerTasksForSingleAccountAsync(false, "sso1");

            // The account's server is asked with a fresh token after the rejected one is revoked.
            Assert.Equal(new object[] { "https://cloud.example", "sso1" }, tokens.Calls.First(c => c.Name == "Initialize").Args);
            Assert.Equal(new object[] { "jwt1" }, tokens.Calls.Single(c => c.Name == "Revoke").Args);
            Assert.Equal(new object[] { "https://cloud.example", "jwt2" }, api.Calls[1].Args);
            // An unsupported domain type and undecryptable data fail their task only; a type this
            // version does not know is acknowledged.
            Assert.Equal(new[] { "t3" }, api.Calls.Where(c => c.Name == "AcknowledgeServerTaskRequestAsync").Select(c => c.Args[2]));
            Assert.Empty(accounts.Calls);
        }
    }
}
