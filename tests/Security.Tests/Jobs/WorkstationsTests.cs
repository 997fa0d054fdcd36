using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Modules;
using Security.Tests.App;
using Security.Tests.Host;
using Valvavan.SharedMessages.Logon;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>
    /// A phone signed up on the cloud server and registered on its legacy server (both "alice"), against the
    /// server stand-in on port 443 (the app matches workstation codes to its accounts by host only) and the
    /// workstation behind it.
    /// </summary>
    public sealed class WorkstationPhone : IAsyncLifetime
    {
        public ServerSession Server { get; private set; } = null!;
        public PhoneSession Phone { get; private set; } = null!;

        public async Task InitializeAsync()
        {
            Server = await ServerSession.StartAsync(443);
            Phone = await PhoneSession.StartAsync(Server);
            await Phone.RegisterAsync("signup alice", "1234");
            await Phone.RunAsync("tap Skip");
            await Phone.WaitForAsync("Tab: Workstations");

            await Server.CommandAsync("legacy alice");
            await Phone.RunAsync("link " + Server.Qr);
            await Phone.WaitForAsync("Register this phone");
            await Phone.RunAsync("tap 4");
            await Server.WaitForAsync("registered");
            await Phone.WaitForAsync("Tab: Workstations");
            await Server.CommandAsync("workstation WS-ALPHA CORP corp.example");
            await Server.CommandAsync(@"logon-settings corp.example MSCSP ca.corp\CA tmpl1");
        }

        /// <summary>
        /// Lets the app run until the screen shows <paramref name="text"/>, going on through the app's Bluetooth
        /// permission primer where it comes up on its own (the stand-in permission is not yet determined).
        /// </summary>
        public async Task<string> WaitForAsync(string text)
        {
            var end = DateTime.UtcNow + TimeSpan.FromSeconds(40);
            var screen = Phone.Screen;
            while (!screen.Contains(text, StringComparison.Ordinal))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"the screen did not show \"{text}\"; it shows:\n{screen}");
                screen = await Phone.RunAsync(screen.Contains("== BluetoothPermissionPrimerPage") ? "tap Continue" : "wait 1");
                screen = Phone.Screen;
            }
            return screen;
        }

        /// <summary>The last code without its connection id: the code of a legacy server.</summary>
        public string LegacyQr => Regex.Replace(Server.Qr!, "&connectionId=[^&]*", "");

        /// <summary>Opens a workstation code; with two accounts on the server, links it to the cloud (older) or legacy one.</summary>
        public async Task<string> OpenAsync(string qr, bool legacy = false)
        {
            await Phone.RunAsync("link " + qr);
            await WaitForAsync("== SSOAccountLinkingToWorkstationPage");
            // Newest first: the legacy account, then the cloud one.
            return await Phone.RunAsync(legacy ? "tap 4" : "tap 7");
        }

        /// <summary>Opens an unlock code, picks the account whose name line is <paramref name="login"/> and confirms.</summary>
        public async Task UnlockAsync(string qr, string login)
        {
            await Phone.RunAsync("link " + qr);
            // With one account for the workstation the app asks at once, else it lists them.
            var screen = await Phone.RunAsync("wait 1");
            for (var i = 0; i < 30 && !screen.Contains("Unlock the workstation as") && !screen.Contains("== WorkstationUnlockAccountSelectionPage"); i++)
                screen = await Phone.RunAsync("wait 1");
            if (!screen.Contains("Unlock the workstation as"))
                await TapButtonAfterAsync(screen, login);
            await WaitForAsync("Unlock the workstation as " + login);
            await Phone.RunAsync("tap 4");
        }

        /// <summary>Taps the first "(button)" listed after the line ending with <paramref name="label"/>.</summary>
        public async Task TapButtonAfterAsync(string screen, string label)
        {
            var lines = screen.Split('\n');
            var at = Array.FindIndex(lines, l => l.TrimEnd().EndsWith(": " + label));
            var button = lines.Skip(at).First(l => l.Contains("Button: (button)"));
            await Phone.RunAsync("tap " + button.Trim().Split('.')[0]);
        }

        /// <summary>
        /// On the Workstations tab, taps the <paramref name="button"/> ("(button)" opens the details, "QR") of the
        /// credential shown as <paramref name="login"/>: the workstation's item lists its credentials in order, each
        /// with its buttons below.
        /// </summary>
        public async Task TapCredentialAsync(string login, string button = "(button)")
        {
            var screen = await Phone.RunAsync("wait 1");
            if (screen.Contains("(slide 2 of 2)"))
                screen = await Phone.RunAsync("tap 1");
            screen = await WaitForAsync(login + " | ");
            var lines = screen.Split('\n');
            var item = Array.FindIndex(lines, l => l.Contains("Item: WS-ALPHA | "));
            // A linked workstation's item also says what disconnecting does.
            var parts = lines[item].Split(" | ").Where(p => !p.StartsWith("Disconnecting ")).ToArray();
            var index = Enumerable.Range(0, (parts.Length - 1) / 2).First(k => parts[1 + 2 * k] == login);
            var target = lines.Skip(item).Where(l => l.Contains("Button: " + button)).ElementAt(index);
            await Phone.RunAsync("tap " + target.Trim().Split('.')[0]);
        }

        /// <summary>Starts the app again on its data folder and signs in with the PIN.</summary>
        public async Task RestartAsync()
        {
            await Phone.RestartAsync();
            await Phone.EnterPinAsync("1234");
            await WaitForAsync("== WorkstationsPage");
        }

        public Task DisposeAsync()
        {
            Phone?.Dispose();
            Server?.Dispose();
            return Task.CompletedTask;
        }
    }

    /// <summary>Workstation credentials and unlock through the server, run in the phone host as a user does them.</summary>
    [Collection(PhoneCollection.Name)]
    public class WorkstationsTests : IClassFixture<WorkstationPhone>
    {
        private readonly WorkstationPhone _w;
        public WorkstationsTests(WorkstationPhone w) => _w = w;

        [Fact]
        public async Task Pla_provisions_a_card_the_workstation_keeps_a_second_code_renews_it_and_legacy_provisions_too()
        {
            await _w.Server.CommandAsync("enrol pla ann");
            await _w.OpenAsync(_w.Server.Qr!);
            await _w.Server.WaitForAsync("for ann provisioned");
            Assert.Contains("ann | Passwordless", await _w.WaitForAsync("ann | Passwordless"));

            await _w.Server.CommandAsync("enrol pla ann");
            await _w.OpenAsync(_w.Server.Qr!);
            await _w.Server.WaitForAsync("\"Renewed\":true");

            await _w.Server.CommandAsync("enrol pla ben");
            await _w.OpenAsync(_w.LegacyQr, legacy: true);
            await _w.Server.WaitForAsync("for ben provisioned");
            await _w.WaitForAsync("ben | Passwordless");
            Assert.Equal(1, _w.Phone.Count("SELECT COUNT(*) FROM VscWsCredentials WHERE Login LIKE '%ben' AND IsCloudServer = 0"));
        }

        [Fact]
        public async Task Entra_id_pla_passes_the_signed_certificate_and_keeps_the_card()
        {
            await _w.Server.CommandAsync("enrol entrapla erin");
            await _w.OpenAsync(_w.Server.Qr!);
            await _w.Server.WaitForAsync("certificate CN=erin installed");
            await _w.Server.WaitForAsync("for erin provisioned");
            await _w.WaitForAsync("erin | Passwordless");
        }

        [Fact]
        public async Task La_adds_a_password_account_that_is_edited_unlocks_and_is_deleted()
        {
            await _w.Server.CommandAsync("enrol la cora Local");
            await _w.OpenAsync(_w.Server.Qr!);
            await _w.WaitForAsync("== CreateNewPACredentialsPage");
            await _w.Phone.RunAsync("type Enter user name cora");
            await _w.Phone.RunAsync("type Enter password Pw-one");
            await _w.Phone.RunAsync("tap Save");
            await _w.Phone.RunAsync("tap Cancel");
            await _w.Phone.RunAsync("tap Accounts");
            await _w.Phone.RunAsync("tap Workstations");
            await _w.WaitForAsync("cora | Password");

            // Edited to the workstation's password (a refusal is the procedure rules' test: a refused server
            // unlock also waits for the Bluetooth attempt to fail), the account unlocks it.
            await _w.Server.CommandAsync(@"ws-account .\cora Pw-two");
            await _w.WaitForAsync("cora | Password");
            await _w.TapCredentialAsync("cora");
            await _w.WaitForAsync("== EditWorkstationAccountPage");
            await _w.Phone.RunAsync("type Enter password Pw-two");
            await _w.Phone.RunAsync("tap Save");
            await _w.Server.CommandAsync("unlock");
            await _w.UnlockAsync(_w.Server.Qr!, "cora");
            await _w.Server.WaitForAsync(@"unlocked for .\cora");

            await _w.WaitForAsync("== WorkstationsPage");
            Assert.Equal(1, _w.Phone.Count(@"SELECT COUNT(*) FROM PasswordBasedWsCredentials WHERE Login = '.\cora'"));
            await _w.WaitForAsync("cora | Password");
            await _w.TapCredentialAsync("cora");
            await _w.WaitForAsync("== EditWorkstationAccountPage");
            await _w.Phone.RunAsync("tap Delete");
            await _w.WaitForAsync("ConfirmationPopup");
            await _w.Phone.RunAsync("tap 4");
            await _w.WaitForAsync("== WorkstationsPage");
            Assert.Equal(0, _w.Phone.Count(@"SELECT COUNT(*) FROM PasswordBasedWsCredentials WHERE Login = '.\cora'"));
        }

        [Fact]
        public async Task Unlock_with_a_card_updates_its_offline_data_and_the_workstation_QR_unlocks_it_too()
        {
            await _w.Server.CommandAsync("enrol pla una");
            await _w.OpenAsync(_w.Server.Qr!);
            await _w.Server.WaitForAsync("for una provisioned");

            await _w.Server.CommandAsync("unlock");
            await _w.UnlockAsync(_w.Server.Qr!, "una");
            await _w.Server.WaitForAsync("unlocked for una");
            await _w.Server.WaitForAsync("offline data kept");

            // The QR button of the credential opens a scanner for that workstation.
            await _w.WaitForAsync("una | Passwordless");
            await _w.TapCredentialAsync("una", "QR");
            await _w.WaitForAsync("== WorkstationUnlockScannerPage");
            await _w.Server.CommandAsync("unlock");
            await _w.Phone.RunAsync("scan " + _w.Server.Qr);
            await _w.WaitForAsync("Unlock the workstation as");
            await _w.Phone.RunAsync("tap 4");
            await _w.Server.WaitForAsync("unlocked for");
        }

        [Fact]
        public async Task Legacy_card_details_lock_the_workstation_show_an_offline_code_and_delete_reaches_the_workstation()
        {
            await _w.Server.CommandAsync("enrol pla lea");
            await _w.OpenAsync(_w.LegacyQr, legacy: true);
            await _w.Server.WaitForAsync("for lea provisioned");
            await _w.Server.CommandAsync("unlock");
            await _w.UnlockAsync(_w.LegacyQr, "lea");
            await _w.Server.WaitForAsync("offline data kept");

            await _w.WaitForAsync("lea | Passwordless");
            await _w.TapCredentialAsync("lea");
            await _w.WaitForAsync("User name: lea");
            await _w.Phone.RunAsync("tap Lock workstation");
            await _w.Server.WaitForAsync("session locked");

            Assert.Contains("OfflinePasswordPopup", await _w.Phone.RunAsync("tap Show offline code"));
            await _w.Phone.RunAsync("tap Close");
            await _w.Phone.RunAsync("tap Delete");
            await _w.WaitForAsync("Delete these credentials?");
            await _w.Phone.RunAsync("tap 4");
            await _w.Server.WaitForAsync("disabled");
            Assert.Equal(0, _w.Phone.Count("SELECT COUNT(*) FROM VscWsCredentials WHERE Login LIKE '%lea'"));
        }

        [Fact]
        public async Task A_card_the_user_disables_at_the_workstation_leaves_the_phone_at_its_next_legacy_operation()
        {
            await _w.Server.CommandAsync("enrol pla dan");
            await _w.OpenAsync(_w.LegacyQr, legacy: true);
            var vsc = (await _w.Server.WaitForAsync("for dan provisioned")).Split(' ')[1];
            await _w.Server.CommandAsync("ws-disable " + vsc);

            await _w.WaitForAsync("dan | Passwordless");
            await _w.TapCredentialAsync("dan");
            await _w.WaitForAsync("User name: dan");
            await _w.Phone.RunAsync("tap Lock workstation");
            await _w.Server.WaitForAsync("VscAuthDisabledByUserSharedMessage");
            await _w.WaitForAsync("The workstation for dan was deleted.");
            await _w.WaitForAsync("== WorkstationsPage");
            Assert.Equal(0, _w.Phone.Count("SELECT COUNT(*) FROM VscWsCredentials WHERE Login LIKE '%dan'"));
            // The toast goes after three seconds.
            while (_w.Phone.Screen.Contains("-- popup"))
                await _w.Phone.RunAsync("wait 1");
        }

        [Fact]
        public async Task After_a_server_unlock_the_primer_comes_again_and_a_card_unlocked_over_bluetooth_locks_the_workstation_from_its_details()
        {
            await _w.Server.CommandAsync("enrol pla ivy");
            await _w.OpenAsync(_w.Server.Qr!);
            var pin = Regex.Match(await _w.Server.WaitForAsync("\"Pin\""), "\"Pin\":\"(\\d+)\"").Groups[1].Value;
            await _w.Server.WaitForAsync("for ivy provisioned");
            var list = await _w.Server.CommandAsync("list");
            // The server's workstation comes in Bluetooth range holding the card; Bluetooth is not yet answered.
            var ble = Path.Combine(_w.Phone.DataFolder, "ble-workstation.json");
            File.WriteAllText(ble, JsonSerializer.Serialize(new
            {
                Id = Regex.Match(list, @"workstation (\S+) ").Groups[1].Value,
                Name = "WS-ALPHA",
                Cards = new[]
                {
                    new { User = "ivy", Domain = "CORP", Pin = pin, PhoneId = Regex.Match(list, @"user=ivy domain=CORP phone=(\S+)").Groups[1].Value },
                },
            }));
            File.Delete(Path.Combine(_w.Phone.DataFolder, "bluetooth-permission.txt"));
            try
            {
                await _w.RestartAsync();
                // The server unlock's success replaces the page under the primer of the Bluetooth attempt beside it.
                await _w.Server.CommandAsync("unlock");
                await _w.UnlockAsync(_w.Server.Qr!, "ivy");
                await _w.Server.WaitForAsync("unlocked for ivy");
                await _w.Phone.WaitForAsync("== WorkstationsPage");
                await _w.TapCredentialAsync("ivy", "Unlock");
                await _w.Phone.WaitForAsync("== BluetoothPermissionPrimerPage");
                await _w.Phone.RunAsync("tap Continue");
                await _w.WaitForAsync("Button: Disconnect");
                Assert.Contains("[workstation WS-ALPHA] unlocked with the virtual smart card of ivy", _w.Phone.Output);
                await _w.TapCredentialAsync("ivy");
                await _w.WaitForAsync("User name: ivy");
                Assert.Contains("[workstation WS-ALPHA] locked by the phone", await _w.Phone.RunAsync("tap Lock workstation"));
            }
            finally
            {
                File.Delete(ble);
                await _w.RestartAsync();
            }
        }
    }

    /// <summary>The procedure rules the jobs rest on, through the app's own classes.</summary>
    public class WorkstationProcedureTests
    {
        /// <summary>A messenger whose MessageReceived handlers the test raises (the stand-in records their add calls).</summary>
        private static void Raise(Fake<IHesMessenger> messenger, object message)
        {
            List<(string Name, Type[] Types, object[] Args)> calls;
            lock (messenger.Calls) calls = messenger.Calls.ToList();
            foreach (var add in calls.Where(c => c.Name == "add_MessageReceived"))
                ((EventHandler<object>)add.Args[0])(messenger, message);
        }

        private static object Procedure(string name, params object[] args) =>
            Activator.CreateInstance(typeof(HesConnectionsManager).Assembly.GetType("CyneZa.Procedures." + name, true)!,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null)!;

        private static Task<bool> RunLogon(object procedure) =>
            (Task<bool>)procedure.GetType().GetMethod("Run")!.Invoke(procedure, ["bob", "pw", "vault"])!;

        [Fact]
        public async Task A_logon_takes_only_the_reply_to_its_own_request_and_a_refusal_is_false()
        {
            var messenger = Fake<IHesMessenger>.Create();
            var run = RunLogon(Procedure("PcLogonWithPasswordUsingHesProc", "ws1", messenger.Object));
            var sent = (UnlockWithPasswordSharedMessage)messenger.Calls.Single(c => c.Name == "SendMessage").Args[1];
            Assert.Equal("ws1", messenger.Calls.Single(c => c.Name == "SendMessage").Args[0]);

            Raise(messenger, new UnlockResultSharedMessage("ws1", "another request", true));
            Assert.False(run.IsCompleted);
            Raise(messenger, new UnlockResultSharedMessage("ws1", sent.UnlockRequestId, false));
            Assert.False(await run);
        }

        [Fact]
        public async Task A_logon_the_workstation_does_not_answer_times_out()
        {
            var messenger = Fake<IHesMessenger>.Create();
            await Assert.ThrowsAsync<TimeoutException>(() => RunLogon(Procedure("PcLogonWithPasswordUsingHesProc", "ws1", messenger.Object)));
            Assert.Contains(messenger.Calls, c => c.Name == "remove_MessageReceived");
        }
    }
}
