using System.Text.RegularExpressions;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Exceptions;
using CyneZa.Infrastructure.Data;
using CyneZa.Infrastructure.Entities;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules.SSO.Models;
using CyneZa.Modules.SSO.Services;
using CyneZa.Utils;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Security.Tests.App;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>The server stand-in the sign-in and sync jobs share; each job starts its own phone on it.</summary>
    public sealed class SignInSyncServer : IAsyncLifetime
    {
        public ServerSession Server { get; private set; }

        public async Task InitializeAsync() => Server = await ServerSession.StartAsync();

        public Task DisposeAsync()
        {
            Server?.Dispose();
            return Task.CompletedTask;
        }
    }

    /// <summary>Web sign-in, sign-in accounts, server sync, notifications, version check.</summary>
    [Collection(PhoneCollection.Name)]
    public class SignInSyncTests(SignInSyncServer shared) : IClassFixture<SignInSyncServer>
    {
        private ServerSession Server => shared.Server;

        // The number of the first control after the line ending with AFTER (e.g. the button under "Label: bob").
        private static int NumberAfter(string screen, string after)
        {
            var lines = screen.Split('\n');
            var line = lines.Skip(Array.FindIndex(lines, l => l.EndsWith(after)) + 1)
                .First(l => Regex.IsMatch(l, @"^\s*\d+\. "));
            return int.Parse(line.Trim()[..line.Trim().IndexOf('.')]);
        }

        private async Task ConfirmAsync(PhoneSession phone, string prompt)
        {
            var screen = await phone.WaitForAsync(prompt);
            // The confirm button is the image button under the "Confirm" label.
            await phone.RunAsync("tap " + NumberAfter(screen, "Label: Confirm"));
        }

        /// <summary>A new phone registered from onboarding with the request OPERATORCOMMAND prints (PIN 111111, no biometrics).</summary>
        private async Task<PhoneSession> RegisteredPhoneAsync(string operatorCommand)
        {
            var phone = await PhoneSession.StartAsync(Server);
            await phone.RegisterAsync(operatorCommand, "111111");
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Profile");
            return phone;
        }

        private async Task<string> ToProfileAsync(PhoneSession phone, string button)
        {
            for (var i = 0; i < 3 && !phone.Screen.Contains("Tab: Profile"); i++)
                await phone.RunAsync("back");
            await phone.RunAsync("tap Profile");
            return await phone.RunAsync("tap " + button);
        }

        [Fact]
        public async Task Cloud_sign_in_goes_straight_with_one_account_and_through_the_selection_with_several()
        {
            using var phone = await RegisteredPhoneAsync("signup amy");

            await Server.CommandAsync("signin");
            await phone.RunAsync("link " + Server.Qr);
            // The assertion carries the counter after the one the sign-up saved.
            Assert.Contains("signed in as amy", await Server.WaitForAsync("counter 2"));
            await phone.WaitForAsync("Tab: Profile");

            // Asked to return to the browser, the iPhone cannot: the flow ends on the confirmation page.
            await Server.CommandAsync("signin");
            await phone.RunAsync($"link {Server.Qr}&returnToBrowser=true");
            await Server.WaitForAsync("counter 3");
            await phone.WaitForAsync("== SignInCompletedPage");
            await phone.RunAsync("tap Continue in app");

            await Server.CommandAsync("signup bea");
            await phone.RunAsync("link " + Server.Qr);
            await ConfirmAsync(phone, "Register this phone");
            await Server.WaitForAsync("kept for bea");
            await Server.CommandAsync("signin bea");
            await phone.RunAsync("link " + Server.Qr);
            var selection = await phone.WaitForAsync("== SSOAccountSelectionPage");
            Assert.Contains("Label: amy", selection);
            await phone.RunAsync("tap " + NumberAfter(selection, "Label: bea"));
            await Server.WaitForAsync("signed in as bea");
        }

        [Fact]
        public async Task Legacy_account_signs_in_on_the_legacy_server_and_moves_to_the_cloud_on_a_cloud_sign_in()
        {
            using var phone = await RegisteredPhoneAsync("legacy dan");

            await Server.CommandAsync("legacy-signin dan");
            await phone.RunAsync("link " + Server.Qr);
            await Server.WaitForAsync("signed in as dan (vault");

            // A new registration of the same account that the server refuses leaves the account its key.
            await Server.CommandAsync("legacy dan");
            await phone.RunAsync("link " + Regex.Replace(Server.Qr!, "secret=[A-Z2-7]+", "secret=JBSWY3DPEHPK3PXP"));
            await ConfirmAsync(phone, "Register this phone");
            await phone.WaitForAsync("Wrong verification code");
            await phone.RunAsync("tap Accept");
            await Server.CommandAsync("legacy-signin dan");
            await phone.RunAsync("link " + Server.Qr);
            await Server.WaitForAsync("signed in as dan (vault");

            // The phone holds only the legacy account of this server: the cloud sign-in moves it first.
            await Server.CommandAsync("signin dan");
            await phone.RunAsync("link " + Server.Qr);
            await ConfirmAsync(phone, "Confirm sign-in to");
            await Server.WaitForAsync("exchanged for sign-up request");
            await Server.WaitForAsync("signed in as dan (credential");
        }

        [Fact]
        public async Task Sign_in_accounts_are_listed_shown_and_deleted_where_the_profile_allows()
        {
            using var phone = await RegisteredPhoneAsync("signup ann");
            try
            {
                await Server.CommandAsync("profile sso off");
                await phone.RunAsync("resume");
                var list = await ToProfileAsync(phone, "SSO accounts");
                await phone.RunAsync("tap " + NumberAfter(list, "Label: ann"));
                await phone.WaitForAsync("== SSOAccountInfoPage");
                Assert.Contains("restricted by policy", await phone.RunAsync("tap Delete"));

                await Server.CommandAsync("profile sso on");
                await phone.RunAsync("resume");
                Assert.Contains("delete this SSO account?", await phone.RunAsync("tap Delete"));
                await phone.RunAsync("tap Delete");
                await phone.WaitForAsync("== SettingsPage");
                Assert.DoesNotContain("Label: ann", await phone.RunAsync("tap SSO accounts"));
            }
            finally
            {
                await Server.CommandAsync("profile sso on");
            }
        }

        [Fact]
        public async Task Server_tasks_reach_the_accounts_and_notifications_and_a_revoked_phone_loses_its_account()
        {
            using var phone = await RegisteredPhoneAsync("signup tom");

            await Server.CommandAsync("task password tom tom@corp.local Pass1! active_directory CORP");
            await phone.RunAsync("resume");
            await Server.WaitForAsync("acknowledged by tom");
            await Server.CommandAsync("task password tom tom@corp.local Pass2! active_directory CORP");
            await phone.RunAsync("resume");
            await Server.WaitForAsync("acknowledged by tom");

            var notes = await ToProfileAsync(phone, "Notifications");
            Assert.Contains("Account tom@corp.local was added by the server.", notes);
            // Read one at a time: "mark all read" stays until none is unread.
            Assert.Contains("✓✓", await phone.RunAsync("tap Account tom@corp.local was added"));
            Assert.DoesNotContain("✓✓", await phone.RunAsync("tap The password for tom@corp.local was updated"));

            await Server.CommandAsync("revoke tom");
            await phone.RunAsync("resume");
            await phone.RunAsync("back");
            Assert.Contains("Account tom was deleted.", await phone.RunAsync("tap Notifications"));
            await Server.CommandAsync("signin");
            Assert.Contains("This phone is not registered.", await phone.RunAsync("link " + Server.Qr));
        }

        [Fact]
        public async Task Version_check_recommends_an_update_until_put_off_and_stops_the_app_when_one_is_required()
        {
            using var phone = await RegisteredPhoneAsync("signup vic");
            try
            {
                await Server.CommandAsync("version - 99.0");
                await phone.RunAsync("resume");
                await phone.WaitForAsync("Button: Remind me later");
                await phone.RunAsync("tap Remind me later");
                Assert.DoesNotContain("Remind me later", await phone.RunAsync("resume"));

                await Server.CommandAsync("version 99.0");
                await phone.RunAsync("resume");
                await phone.WaitForAsync("== UpdateRequiredPage");
                Assert.Contains("[phone] would open: itms-apps://", await phone.RunAsync("tap Update"));
            }
            finally
            {
                await Server.CommandAsync("version -");
            }
        }
    }

    /// <summary>The rules under the jobs: what the server's error codes do to an account, and what deleting an account unlinks.</summary>
    public class SignInSyncRuleTests : IDisposable
    {
        private readonly SqliteConnection _db = new("Data Source=:memory:");

        public void Dispose() => _db.Dispose();

        private static Type AppType(string name) => typeof(IWebApiClient).Assembly.GetType(name, throwOnError: true)!;

        [Fact]
        public async Task Not_found_deletes_the_account_with_a_notification_forbidden_deactivates_it_until_a_check_passes()
        {
            _db.Open();
            var services = new ServiceCollection();
            services.AddDbContextFactory<ApplicationContext>(o => o.UseSqlite(_db));
            var credentials = Fake<IAuthenticatorFido2CredentialsService>.Create();
            credentials.Returns["GetFido2Credential"] = (Func<object[], object>)(a => new AuthenticatorFido2Credential { Id = (string)a[0], RpId = "cloud.example", DisplayName = "amy" });
            var notifications = Fake<INotificationService>.Create();
            services.AddSingleton(credentials.Object).AddSingleton(notifications.Object)
                .AddSingleton(Fake<IWebApiClient>.Create().Object).AddSingleton(Fake<IToastsManager>.Create().Object)
                .AddSingleton(Fake<IAuthTokenProvider>.Create().Object).AddLogging()
                // As MauiProgram joins it.
                .AddTransient(typeof(ISSOAccountSynchronizationService), AppType("CyneZa.Modules.SSO.Services.SSOAccountSynchronizationService"));
            var provider = services.BuildServiceProvider();
            var factory = provider.GetRequiredService<IDbContextFactory<ApplicationContext>>();
            await using (var context = factory.CreateDbContext())
            {
                await context.Database.MigrateAsync();
                foreach (var id in new[] { "gone", "blocked", "kept" })
                    context.Fido2Credentials.Add(new AuthenticatorFido2Credential { Id = id, CredentialId = id, RpId = "cloud.example" });
                await context.SaveChangesAsync();
            }
            var sync = provider.GetRequiredService<ISSOAccountSynchronizationService>();
            async Task<bool> IsActive(string id) { await using var c = factory.CreateDbContext(); return (await c.Fido2Credentials.FindAsync(id))!.IsActive; }

            await sync.HandleServerActionExceptionAsync(new ServerActionException("mobile_not_found", ""), "gone");
            await sync.HandleServerActionExceptionAsync(new ServerActionException("request_forbidden", ""), "blocked");
            await sync.HandleServerActionExceptionAsync(new ServerActionException("request_invalid", ""), "kept");

            Assert.Equal(new object[] { "gone", "cloud.example" }, credentials.Calls.Single(c => c.Name == "DeleteWithCleanupAsync").Args);
            Assert.Equal(new object[] { "Notification.AccountDeleted", new object[] { "amy" } }, notifications.Calls.Single().Args);
            Assert.False(await IsActive("blocked"));
            Assert.True(await IsActive("kept"));

            Assert.True(await sync.VerifyAccountAccessAsync("blocked", "cloud.example"));
            Assert.True(await IsActive("blocked"));
        }

        [Fact]
        public async Task Deleting_an_account_unlinks_credentials_shared_with_another_account_and_deletes_those_it_alone_holds()
        {
            var shared = new PasswordBasedWsCredentialsModel { Id = "shared", V4SSOAccountId = "amy4", V3SSOAccountId = "amy3" };
            var vsc = new VscWsCredentialsModel { Id = "vsc", V4SSOAccountId = "amy4", IsCloudServer = true };
            var password = new PasswordBasedWsCredentialsModel { Id = "pw", V4SSOAccountId = "amy4" };
            var other = new PasswordBasedWsCredentialsModel { Id = "other", V4SSOAccountId = "bob4" };
            var workstations = Fake<IWorkstationAccountsService>.Create();
            workstations.Returns["GetAllWorkstationAccounts"] = new List<WorkstationAccountModel>
            {
                new() { WorkstationId = "ws1", AssignedCredentials = [shared, vsc] },
                new() { WorkstationId = "ws2", AssignedCredentials = [password, other] },
            };
            var vscService = Fake<IVscWsCredentialsService>.Create();
            var passwordService = Fake<IPasswordBasedWsCredentialsService>.Create();
            var fido2 = Fake<IAuthenticatorFido2CredentialsService>.Create();
            var diagnostics = Fake<IDiagnosticService>.Create().Object;
            var processor = Activator.CreateInstance(AppType("CyneZa.Modules.SSO.DeleteSSOAccountProcessor"),
                new RSAKeysHelper(diagnostics, NullLogger<RSAKeysHelper>.Instance), Fake<INavigationService>.Create().Object,
                vscService.Object, Fake<IHesConnectionsManager>.Create().Object, Fake<IValvavanSSOAccountService>.Create().Object,
                Fake<IPhoneInfoService>.Create().Object, diagnostics, fido2.Object, workstations.Object, passwordService.Object,
                (ILogger)NullLogger.Instance)!;
            var model = (GenericOperationModel)processor.GetType().GetMethod("GetModel")!
                .Invoke(processor, [new SSOAccountModel { Id = "amy4", ServerName = "cloud.example", UserName = "amy" }])!;

            Assert.True((await model.OperationTask()).Success);

            Assert.Equal(new object[] { "shared", true, false }, workstations.Calls.Single(c => c.Name == "ClearSSOAccountLinkAsync").Args);
            Assert.Same(vsc, vscService.Calls.Single(c => c.Name == "DeleteVscCredentialsAsync").Args[0]);
            Assert.Same(password, passwordService.Calls.Single(c => c.Name == "DeleteAccountAsync").Args[0]);
            Assert.Equal(new object[] { "amy4", "cloud.example" }, fido2.Calls.Single(c => c.Name == "DeleteWithCleanupAsync").Args);
        }
    }
}
