using System.Text.Json.Nodes;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>
    /// Registering the phone, setting and changing the PIN, biometrics, logging in and erasing the data, each run
    /// in the phone host on a fresh data folder as a user does it.
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class RegisterPinLoginTests
    {
        /// <summary>Types the PIN; with <paramref name="expect"/>, lets the app run until it prints that (or the data file <paramref name="inFile"/> holds it) and asserts it did.</summary>
        private static async Task PinAsync(PhoneSession phone, string pin, string? expect = null, string? inFile = null)
        {
            // The keys are behind the loading popup while the last PIN is checked.
            for (var second = 0; phone.Screen.Contains("popup LoadingPopup") && second < 30; second++)
                await phone.RunAsync("wait 1");
            var from = phone.Output.Length;
            foreach (var digit in pin)
                await phone.RunAsync($"tap \"{digit}\"");
            string Shown() => inFile == null ? phone.Output[from..] : Read(phone, inFile);
            for (var second = 0; expect != null && !Shown().Contains(expect) && second < 30; second++)
                await phone.RunAsync("wait 1");
            Assert.Contains(expect ?? "", Shown());
        }

        /// <summary>Scans the server's last request on the registration scanner and confirms it (the button under "Confirm").</summary>
        private static async Task ScanAndConfirmAsync(PhoneSession phone, string qr)
        {
            await phone.RunAsync("scan " + qr);
            await phone.WaitForAsync("Register this phone");
            await phone.RunAsync("tap 4");
        }

        private static string Read(PhoneSession phone, params string[] path) => File.ReadAllText(Path.Combine([phone.DataFolder, .. path]));

        [Fact]
        public async Task Signup_stores_the_credential_and_the_PIN_unlocks_after_restart()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await server.CommandAsync("signup alice");
            await phone.ToScannerAsync();
            await ScanAndConfirmAsync(phone, server.Qr!);

            Assert.Contains("Step 3 of", await phone.WaitForAsync("== SetPinPage"));
            await server.WaitForAsync("kept for alice");
            Assert.Equal(1, phone.Count("SELECT COUNT(*) FROM Fido2Credentials"));

            await PinAsync(phone, "1234");
            Assert.Contains("Step 4 of", await phone.WaitForAsync("== ConfirmPinPage"));
            await PinAsync(phone, "1243", "Wrong PIN.");
            await PinAsync(phone, "1234");
            await phone.WaitForAsync("== BiometricEnablingPage");
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Accounts");

            Assert.Contains("== LoginPage", await phone.RestartAsync());
            await PinAsync(phone, "4321", "Wrong PIN.");
            await PinAsync(phone, "1234");
            await phone.WaitForAsync("Tab: Accounts");
        }

        [Fact]
        public async Task Registration_codes_that_fail_show_the_apps_messages_and_the_scanner_goes_on()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await phone.ToScannerAsync();

            Assert.Contains("Wrong QR code", await phone.RunAsync("scan valvavan://authenticator/?action=signin&v=2&url=x&requestId=1"));

            // A sign-up request the server does not know.
            await phone.WaitForAsync("(camera scanning");
            await ScanAndConfirmAsync(phone, $"valvavan://authenticator/?action=signup&v=2&url={Uri.EscapeDataString(server.BaseUrl)}&requestId=0123");
            Assert.Contains("Something went wrong", await phone.WaitForAsync("Button: Accept"));
            await phone.RunAsync("tap Accept");

            // Back on the scanner, the next code is taken.
            await server.CommandAsync("signup alice");
            await ScanAndConfirmAsync(phone, server.Qr!);
            await phone.WaitForAsync("== SetPinPage");
        }

        [Fact]
        public async Task Legacy_code_registers_the_vault_and_asks_for_a_PIN()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await server.CommandAsync("legacy bob");
            await phone.ToScannerAsync();
            await ScanAndConfirmAsync(phone, server.Qr!);

            await phone.WaitForAsync("== SetPinPage");
            await server.WaitForAsync("registered");
            Assert.Equal(1, phone.Count("SELECT COUNT(*) FROM ValvavanSSOAccounts"));
        }

        [Fact]
        public async Task Biometrics_enabled_at_setup_unlock_on_start_until_turned_off_in_security_settings()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("signup alice", "1234");
            await phone.RunAsync("tap Enable");
            await phone.WaitForAsync("Tab: Accounts");

            // The sensor answers at once: the start passes the PIN page by itself.
            await phone.RestartAsync();
            await phone.WaitForAsync("Tab: Accounts");

            await phone.RunAsync("tap Profile");
            await phone.RunAsync("tap Security");
            Assert.Contains("Switch: on", await phone.WaitForAsync("Session lifetime: 15 seconds"));
            // A tap on the switch flips it and runs the row's command.
            await phone.RunAsync("toggle 4");
            await phone.RunAsync("tap 3");
            Assert.Contains("PinLogin", Read(phone, "AppData", "settings.json"));

            Assert.Contains("== LoginPage", await phone.RestartAsync());
            await phone.RunAsync("wait 2");
            Assert.Contains("== LoginPage", phone.Screen);
        }

        [Fact]
        public async Task Changed_PIN_unlocks_after_restart_and_the_old_one_does_not()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("signup alice", "1234");
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Accounts");
            await phone.RunAsync("tap Profile");
            await phone.RunAsync("tap Security");
            await phone.RunAsync("tap Change PIN");

            await PinAsync(phone, "9999", "2 attempts left");
            await PinAsync(phone, "1234", "Enter a new PIN");
            await PinAsync(phone, "1234", "must differ");
            await PinAsync(phone, "5678");
            await PinAsync(phone, "5679", "Wrong PIN.");
            await PinAsync(phone, "5678");
            await phone.WaitForAsync("== SecuritySettingsPage");

            await phone.RestartAsync();
            await PinAsync(phone, "1234", "Wrong PIN.");
            await PinAsync(phone, "5678");
            await phone.WaitForAsync("Tab: Accounts");
        }

        [Fact]
        public async Task Resume_after_the_session_lifetime_asks_for_the_PIN_then_runs_a_link_that_came_meanwhile()
        {
            using var server = await ServerSession.StartAsync();
            await server.CommandAsync("profile lifetime 0");
            using var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("signup alice", "1234");
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Accounts");

            Assert.Contains("== LoginPage", await phone.RunAsync("resume"));
            await server.CommandAsync("signin alice");
            Assert.Contains("== LoginPage", await phone.RunAsync("link " + server.Qr));

            await PinAsync(phone, "1234");
            await server.WaitForAsync("signed in as alice");
        }

        [Fact]
        public async Task Tenth_wrong_PIN_wipes_everything_and_returns_to_onboarding()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("signup alice", "1234");
            await phone.RunAsync("tap Skip");
            await phone.WaitForAsync("Tab: Accounts");
            await phone.RestartAsync();

            // Each PIN is typed once the app has counted the one before.
            for (var attempt = 1; attempt < 10; attempt++)
                await PinAsync(phone, "0000", $"\"COUNTER_FOR_INCORRECT_PIN_ENTRIES\":\"{attempt}\"", "securestorage.json");
            await PinAsync(phone, "0000");

            await phone.WaitForAsync("== OnboardingPage");
            AssertWiped(phone);
        }

        [Fact]
        public async Task Start_with_the_wrong_PIN_count_at_the_limit_completes_the_wipe()
        {
            using var server = await ServerSession.StartAsync();
            var folder = Path.Combine(Path.GetTempPath(), "phone-session-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var phone = await PhoneSession.StartAsync(server, folder))
                {
                    await phone.RegisterAsync("signup alice", "1234");
                    await phone.RunAsync("tap Skip");
                    await phone.WaitForAsync("Tab: Accounts");
                }

                // The tenth wrong PIN was counted, and the app stopped before its wipe.
                var secure = Path.Combine(folder, "securestorage.json");
                var entries = JsonNode.Parse(File.ReadAllText(secure))!;
                entries["COUNTER_FOR_INCORRECT_PIN_ENTRIES"] = "10";
                File.WriteAllText(secure, entries.ToJsonString());

                using var again = await PhoneSession.StartAsync(server, folder);
                await again.WaitForAsync("== OnboardingPage");
                AssertWiped(again);
            }
            finally
            {
                Directory.Delete(folder, recursive: true);
            }
        }

        [Fact]
        public async Task Erase_all_data_from_the_profile_empties_the_stores()
        {
            using var server = await ServerSession.StartAsync();
            using var phone = await PhoneSession.StartAsync(server);
            await phone.RegisterAsync("signup alice", "1234");
            await phone.RunAsync("tap Enable");
            await phone.WaitForAsync("Tab: Accounts");
            await phone.RunAsync("tap Profile");

            Assert.Contains("Are you sure", await phone.RunAsync("tap Exit"));
            await phone.RunAsync("tap Log out");

            await phone.WaitForAsync("== OnboardingPage");
            AssertWiped(phone);
            await phone.RestartAsync();
            await phone.WaitForAsync("== OnboardingPage");
        }

        private static void AssertWiped(PhoneSession phone)
        {
            Assert.Equal("{}", Read(phone, "securestorage.json").Trim());
            Assert.Equal("{}", Read(phone, "AppData", "settings.json").Trim());
            Assert.Equal(0, phone.Count("SELECT COUNT(*) FROM Fido2Credentials"));
            Assert.Equal(0, phone.Count("SELECT COUNT(*) FROM UserProfiles"));
            var keys = Path.Combine(phone.DataFolder, "AppData", "SecureEnclave");
            Assert.True(!Directory.Exists(keys) || Directory.GetFiles(keys).Length == 0);
        }
    }
}
