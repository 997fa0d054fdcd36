using System.Runtime.CompilerServices;
using System.Text;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.ViewModels;
using CyneZa.ViewModels.OtpViewModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using OtpNet;
using Security.Tests.App;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>A phone registered once (sign-up, PIN 111111, no biometrics) that the OTP account jobs share.</summary>
    public sealed class RegisteredPhone : IAsyncLifetime
    {
        public ServerSession Server { get; private set; }
        public PhoneSession Phone { get; private set; }

        public async Task InitializeAsync()
        {
            Server = await ServerSession.StartAsync();
            Phone = await PhoneSession.StartAsync(Server);
            await Phone.RegisterAsync("signup alice", Pin);
            await Phone.RunAsync("tap Skip");
            await Phone.WaitForAsync("Tab: Accounts");
        }

        public const string Pin = "111111";

        public Task DisposeAsync()
        {
            Phone?.Dispose();
            Server?.Dispose();
            return Task.CompletedTask;
        }
    }

    [Collection(PhoneCollection.Name)]
    public class OtpAccountsTests(RegisteredPhone registered) : IClassFixture<RegisteredPhone>
    {
        private static readonly byte[] Seed20 = Encoding.ASCII.GetBytes("12345678901234567890");
        private static readonly byte[] Seed32 = Encoding.ASCII.GetBytes("12345678901234567890123456789012");

        private PhoneSession Phone => registered.Phone;

        private async Task<string> ToAccountsAsync()
        {
            for (var i = 0; i < 3 && !Phone.Screen.Contains("Tab: Accounts"); i++)
                await Phone.RunAsync("back");
            await Phone.RunAsync("tap Accounts");
            return await Phone.WaitForAsync("Button: Add OTP");
        }

        // The lines "Label: ACCOUNT" ... then the first line holding WHAT: its number and text.
        private static (int Number, string Text) After(string screen, string account, string what)
        {
            var lines = screen.Split('\n');
            var line = lines.Skip(Array.FindIndex(lines, l => l.EndsWith("Label: " + account))).First(l => l.Contains(what));
            return (int.Parse(line[..line.IndexOf('.')]), line[(line.IndexOf(what) + what.Length)..]);
        }

        /// <summary>The code the list shows for the account, read where it cannot have turned over since, is the RFC 6238 code.</summary>
        private async Task<string> AssertShownCodeAsync(string account, byte[] key, OtpHashMode hash, int period, int digits)
        {
            while (true)
            {
                var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var screen = await Phone.RunAsync("wait 1");
                var after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                if (before / period != after / period || after % period < 2)
                    continue;
                var expected = OtpCodeTests.Code(key, hash, after / period, digits);
                Assert.Equal(expected, After(screen, account, "Item: ").Text.Replace(" ", ""));
                return expected;
            }
        }

        [Fact]
        public async Task ScannedCodeIsSavedWithItsSecretEncryptedAndShowsTheRfcCode_OtherTextShowsTheErrorToast()
        {
            await ToAccountsAsync();
            await Phone.RunAsync("tap Add OTP");
            Assert.Contains("This is not an OTP QR code.", await Phone.RunAsync("scan https://example.com/otp"));

            var secret = Base32Encoding.ToString(Seed20);
            Assert.Contains("Added successfully.", await Phone.RunAsync($"scan otpauth://totp/ScanCo:erin?secret={secret}&digits=8&period=60"));
            await AssertShownCodeAsync("erin", Seed20, OtpHashMode.Sha1, 60, 8);

            // At rest the secret is sealed under the master key.
            using var db = new SqliteConnection($"Data Source={Path.Combine(Phone.DataFolder, "AppData", "valvavan.db")};Mode=ReadOnly;Pooling=False");
            db.Open();
            using var query = new SqliteCommand("SELECT Secret FROM OtpEntries WHERE AccountName = $name", db);
            query.Parameters.AddWithValue("$name", "erin");
            var stored = (string)query.ExecuteScalar();
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.DoesNotContain(secret, stored);
            Assert.NotEqual(Seed20, Convert.FromBase64String(stored));
        }

        [Fact]
        public async Task TypedAccountIsCheckedThenSavedWithTheAdvancedOptionsAndShowsTheRfcCode()
        {
            await ToAccountsAsync();
            await Phone.RunAsync("tap Add OTP");
            await Phone.RunAsync("tap Enter manually");

            var empty = await Phone.RunAsync("tap Add");
            Assert.Equal(2, empty.Split('\n').Count(l => l.EndsWith("This field cannot be empty.")));
            await Phone.RunAsync("type Enter account name frank");
            Assert.Contains("The secret key is not compatible.", await Phone.RunAsync("type Enter secret key ABC189!"));
            var secret = Base32Encoding.ToString(Seed32);
            // Spaces typed in the key are dropped.
            var grouped = string.Join(" ", secret.Chunk(4).Select(c => new string(c)));
            Assert.Contains($"= \"{secret}\"", await Phone.RunAsync("type Enter secret key " + grouped));

            await Phone.RunAsync($"toggle {After(Phone.Screen, "Advanced", "Switch: ").Number}");
            Assert.Contains("The value cannot be less than 15.", await Phone.RunAsync("type Enter valid period 10"));
            Assert.Contains("(it is disabled)", await Phone.RunAsync("tap Add"));
            await Phone.RunAsync("type Enter valid period 60");
            await Phone.RunAsync("toggle \"8\"");
            await Phone.RunAsync("toggle SHA256");
            Assert.Contains("Added successfully.", await Phone.RunAsync("tap Add"));

            await AssertShownCodeAsync("frank", Seed32, OtpHashMode.Sha256, 60, 8);
        }

        [Fact]
        public async Task ListedCodeTurnsOverWithItsPeriodAndATapCopiesIt()
        {
            await ToAccountsAsync();
            await Phone.RunAsync("tap Add OTP");
            await Phone.RunAsync($"scan otpauth://totp/ListCo:gina?secret={Base32Encoding.ToString(Seed20)}&period=15");

            await AssertShownCodeAsync("gina", Seed20, OtpHashMode.Sha1, 15, 6);
            var first = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 15;
            // The next step's code replaces it without any touch.
            while (DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 15 == first)
                await Phone.RunAsync("wait 1");
            var code = await AssertShownCodeAsync("gina", Seed20, OtpHashMode.Sha1, 15, 6);

            var copied = await Phone.RunAsync($"tap {After(Phone.Screen, "gina", "Item: ").Number}");
                        Assert.Contains("-- popup CopiedToast --", copied);
            var held = copied.Split('\n').First(l => l.Contains("clipboard now holds: ")).Split(": ")[1].Trim();
            Assert.True(held == code || held == OtpCodeTests.Code(Seed20, OtpHashMode.Sha1, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 15, 6));

            // Copied again before the first toast has gone: no toast is left once both have had their time.
            await Phone.RunAsync($"tap {After(Phone.Screen, "gina", "Item: ").Number}");
            Assert.DoesNotContain("CopiedToast", await Phone.RunAsync("wait 2"));
        }

        [Fact]
        public async Task EditedAccountIsRenamedAndDeletedOneIsGone_BothAfterARestart()
        {
            await ToAccountsAsync();
            foreach (var account in new[] { "hank", "ivy" })
            {
                await Phone.RunAsync("tap Add OTP");
                await Phone.RunAsync($"scan otpauth://totp/EditCo:{account}?secret={Base32Encoding.ToString(Seed20)}");
                await Phone.WaitForAsync("Label: " + account);
            }
            // The "added" toasts close 3 s after the last scan; waiting them out keeps the screen's numbers still.
            await Phone.RunAsync("wait 4");

            var edit = await Phone.RunAsync($"tap {After(Phone.Screen, "hank", "Button: (button)").Number}");
            // The page opens with the entry's own names in its fields.
            Assert.Contains("\"Enter issuer\" = \"EditCo\"", edit);
            Assert.Contains("\"Enter account name\" = \"hank\"", edit);
            await Phone.RunAsync("type Enter issuer Renamed");
            await Phone.RunAsync("type Enter account name hank2");
            await Phone.RunAsync("tap Save");
            await Phone.WaitForAsync("Label: hank2");

            await Phone.RunAsync($"tap {After(Phone.Screen, "ivy", "Button: (button)").Number}");
            await Phone.WaitForAsync("Button: Delete");
            Assert.Contains("-- popup ConfirmationPopup --", await Phone.RunAsync("tap Delete"));
            await Phone.RunAsync("tap 4");
            var list = await Phone.WaitForAsync("Button: Add OTP");
            Assert.DoesNotContain("Label: ivy", list);

            Assert.Contains("== LoginPage", await Phone.RestartAsync());
            await Phone.EnterPinAsync(RegisteredPhone.Pin);
            await Phone.WaitForAsync("Tab: Accounts");
            list = await ToAccountsAsync();
            Assert.Contains("Label: Renamed", list);
            Assert.DoesNotContain("Label: hank\n", list + "\n");
            Assert.DoesNotContain("Label: ivy", list);
            await AssertShownCodeAsync("hank2", Seed20, OtpHashMode.Sha1, 30, 6);
        }

    }

    /// <summary>The rules under the OTP account jobs that the host cannot show: the period field's use and the time left.</summary>
    public class OtpAccountsRulesTests
    {
        private static readonly byte[] Seed20 = Encoding.ASCII.GetBytes("12345678901234567890");

        [Fact]
        public async Task TypedAccountWithoutAdvancedOptionsTakesThirtySecondsWhateverThePeriodField()
        {
            var entries = Fake<IOtpEntriesService>.Create();
            var form = new AddOtpManuallyViewModel(entries.Object, Fake<IToastsManager>.Create().Object, Fake<INavigationService>.Create().Object,
                Fake<IDiagnosticService>.Create().Object, NullLogger<AddOtpManuallyViewModel>.Instance)
            {
                AccountName = " kim ",
                Secret = Base32Encoding.ToString(Seed20),
                Seconds = "60",
            };

            form.AddCommand.Execute(null);

            OtpParameters saved = null;
            for (var waited = 0; waited < 5000 && saved == null; waited += 10)
            {
                await Task.Delay(10);
                lock (entries.Calls)
                    saved = entries.Calls.FirstOrDefault(c => c.Name == nameof(IOtpEntriesService.Create)).Args?[0] as OtpParameters;
            }
            Assert.Equal(("kim", 30), (saved.AccountName, saved.Period));
        }

        [Fact]
        public async Task TimeLeftRunsToTheEndOfTheRfcStepWhereANewCodeIsMade()
        {
            const int period = 15;
            var entry = (OtpEntryModel)RuntimeHelpers.GetUninitializedObject(typeof(OtpEntryModel));
            entry.Id = "1";
            entry.Period = period;
            var entries = Fake<IOtpEntriesService>.Create();
            var made = 0;
            entries.Returns[nameof(IOtpEntriesService.GetOtpCode)] = (Func<object[], object>)(_ => Interlocked.Increment(ref made).ToString());
            using var timer = new System.Timers.Timer(1000);
            var code = new OtpViewModel(entry, timer, entries.Object, Fake<IDiagnosticService>.Create().Object, NullLogger.Instance);

            for (var waited = 0; waited < 5000 && code.OtpCode == null; waited += 10)
                await Task.Delay(10);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(code.EndTime, 1, period);
            Assert.True((now + code.EndTime) % period is 0 or 1 or period - 1, $"{now} + {code.EndTime}");

            timer.Start();
            for (var waited = 0; waited < (period + 3) * 1000 && code.OtpCode == "1"; waited += 10)
                await Task.Delay(10);
            Assert.Equal("2", code.OtpCode);
            Assert.True(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % period is 0 or 1 or period - 1);
            code.Dispose();
        }
    }
}
