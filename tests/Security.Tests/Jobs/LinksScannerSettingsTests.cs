using System.IO.Compression;
using System.Text.RegularExpressions;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>
    /// Deep links, the scanner tab, the settings tab and the Bluetooth permission primer, each run in the phone host
    /// on a fresh data folder as a user does it. The phone registers through a legacy sign-up link: its account is
    /// kept under the server's host name, which the workstation requests name on any port.
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class LinksScannerSettingsTests
    {
        /// <summary>Opens a legacy sign-up link on the onboarding screen, confirms it and sets the PIN 1234; ends on the tabs.</summary>
        private static async Task<PhoneSession> RegisterByLinkAsync(ServerSession server)
        {
            var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("legacy bob", "1234", byLink: true);
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Accounts");
            return phone;
        }

        [Fact]
        public async Task Links_open_their_flow_pages_and_an_unknown_action_opens_the_tabs()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await RegisterByLinkAsync(server);

            await server.CommandAsync("enrol pla bob");
            await phone.RunAsync("link " + server.Qr);
            await phone.WaitForAsync("Enable passwordless sign-in on this workstation?");
            await phone.RunAsync("tap 6");
            await phone.WaitForAsync("Tab: Accounts");

            await server.CommandAsync("enrol la bob");
            await phone.RunAsync("link " + server.Qr);
            Assert.Contains("\"Enter user name\" = \"bob\"", await phone.WaitForAsync("== CreateNewPACredentialsPage"));
            await phone.RunAsync("tap Cancel");

            await phone.RunAsync("link valvavan://authenticator/?action=other");
            await phone.WaitForAsync("Tab: Workstations *");
        }

        [Fact]
        public async Task Scanner_tab_ignores_other_codes_and_routes_a_workstation_code_to_its_flow()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await RegisterByLinkAsync(server);

            await phone.RunAsync("tap Scanner");
            await phone.WaitForAsync("(camera scanning");
            Assert.Contains("(camera scanning", await phone.RunAsync("scan hello world"));
            Assert.DoesNotContain("Toast", phone.Screen);

            await server.CommandAsync("enrol entrapla bob");
            await phone.RunAsync("scan " + server.Qr);
            await phone.WaitForAsync("Enable passwordless sign-in on this workstation?");
            await phone.RunAsync("back");
            await phone.WaitForAsync("(camera scanning");
        }

        [Fact]
        public async Task Language_switch_changes_the_texts_at_once_and_the_scanner_home_tab_opens_after_restart()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await RegisterByLinkAsync(server);

            await phone.RunAsync("tap Profile");
            await phone.RunAsync("tap Interface");
            await phone.RunAsync("toggle 3");
            Assert.Contains("Ukrainian", await phone.RunAsync("tap English"));
            await phone.RunAsync("tap Ukrainian");
            Assert.Contains("Про застосунок", await phone.WaitForAsync("Tab: Профіль *"));

            Assert.Contains("Введіть PIN-код", await phone.RestartAsync());
            await phone.EnterPinAsync("1234");
            await phone.WaitForAsync("Tab: Сканер *");

            // The Profile page's own language row, back to English.
            await phone.RunAsync("tap Профіль");
            Assert.Contains("Ukrainian", await phone.RunAsync("tap 8"));
            await phone.RunAsync("tap English");
            Assert.Contains("Change PIN", await phone.WaitForAsync("Tab: Profile *"));
        }

        [Fact]
        public async Task Send_report_shares_a_zip_of_the_log_files_and_help_opens_the_guide()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await RegisterByLinkAsync(server);
            await phone.RunAsync("tap Profile");

            var shared = Regex.Match(await phone.RunAsync("tap Send report"), @"would share the file: (\S+)").Groups[1].Value;
            using (var zip = ZipFile.OpenRead(shared))
            {
                var log = Assert.Single(zip.Entries);
                Assert.Equal(Path.GetFileName(Directory.GetFiles(Path.Combine(phone.DataFolder, "Cache", "Logs")).Single()), log.Name);
                using var text = new StreamReader(log.Open());
                Assert.Contains("APP STARTUP", text.ReadToEnd());
            }

            Assert.Contains("would open in the browser: https://help.", await phone.RunAsync("tap Help"));
        }

        [Fact]
        public async Task First_Bluetooth_unlock_shows_the_permission_primer_before_the_OS_dialog()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await RegisterByLinkAsync(server);

            // A password-based account of the workstation, to unlock over Bluetooth.
            await server.CommandAsync("enrol la bob");
            var workstation = Regex.Match(server.Qr!, "wid=([^&]+)").Groups[1].Value;
            await phone.RunAsync("link " + server.Qr);
            await phone.WaitForAsync("== CreateNewPACredentialsPage");
            await phone.RunAsync("type Enter password Secret1");
            await phone.RunAsync("tap Save");
            await phone.WaitForAsync("Tab: Accounts");

            await phone.RunAsync($"link valvavan://authenticator/?action=ble-u&wid={workstation}&name=PC&routingId=r1");
            await phone.WaitForAsync("Unlock the workstation as bob?");
            await phone.RunAsync("tap 4");
            Assert.Contains("Continue", await phone.WaitForAsync("== BluetoothPermissionPrimerPage"));
            Assert.Contains("iOS asks", await phone.RunAsync("tap Continue"));
            Assert.Equal("Granted", File.ReadAllText(Path.Combine(phone.DataFolder, "bluetooth-permission.txt")));
        }
    }
}
