using System.Text.Json;
using System.Text.RegularExpressions;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>
    /// A phone registered with the server (cloud account alice, legacy account carol) that holds the
    /// password credential bob of the server's workstation (a "la" enrolment), with that workstation in
    /// Bluetooth range (ble-workstation.json in the data folder: the stand-in workstation knows bob's password).
    /// </summary>
    public sealed class BluetoothPhone : IAsyncLifetime
    {
        public ServerSession Server { get; private set; } = null!;
        public PhoneSession Phone { get; private set; } = null!;
        public string WorkstationId { get; private set; } = "";

        public async Task InitializeAsync()
        {
            Server = await ServerSession.StartAsync();
            Phone = await PhoneSession.StartAsync(Server);
            await Phone.RegisterAsync("signup alice", "1111");
            await Phone.RunAsync("tap Skip");
            await Server.CommandAsync("legacy carol");
            await Phone.RunAsync("link " + Server.Qr);
            await Phone.RunAsync("tap 4");
            await Server.CommandAsync("ws-account bob S3cret!");
            await Server.CommandAsync("enrol la bob");
            await Phone.RunAsync("link " + Server.Qr);
            await Phone.RunAsync("type 4 S3cret!");
            await Phone.RunAsync("tap Save");
            WorkstationId = Regex.Match(await Server.CommandAsync("list"), @"workstation (\S+) ").Groups[1].Value;
            File.WriteAllText(Path.Combine(Phone.DataFolder, "ble-workstation.json"), JsonSerializer.Serialize(new
            {
                Id = WorkstationId,
                Name = "WORKSTATION-1",
                Accounts = new Dictionary<string, string> { ["bob"] = "S3cret!" },
            }));
            // The user allowed Bluetooth before (the iOS permission stand-in keeps the answer here).
            File.WriteAllText(Path.Combine(Phone.DataFolder, "bluetooth-permission.txt"), "Granted");
        }

        /// <summary>Starts the app again (the workstation comes back locked and unlinked) and signs in with the PIN.</summary>
        public async Task RestartAsync()
        {
            await Phone.RestartAsync();
            await Phone.EnterPinAsync("1111");
            await Phone.WaitForAsync("WORKSTATION-1 |");
        }

        private string? _serverQrUnlock;

        /// <summary>
        /// Switches Advanced settings "Bluetooth only unlock" on and confirms the server's unlock QR; done once
        /// (it moves carol to a cloud account, whose server name then no longer matches a QR on this port).
        /// </summary>
        public async Task<string> UnlockWithServerQrBluetoothOnlyAsync()
        {
            if (_serverQrUnlock != null)
                return _serverQrUnlock;
            await Phone.RunAsync("tap Profile");
            var settings = await Phone.RunAsync("tap Advanced settings");
            if (settings.Contains("3. Switch: off"))
                await Phone.RunAsync("toggle 3");
            await Phone.RunAsync("back");
            await Phone.RunAsync("tap Workstations");
            await Server.CommandAsync("unlock");
            await Phone.RunAsync("link " + Server.Qr);
            return _serverQrUnlock = await Phone.RunAsync("tap 4");
        }

        public Task DisposeAsync()
        {
            Phone?.Dispose();
            Server?.Dispose();
            return Task.CompletedTask;
        }
    }

    [Collection(PhoneCollection.Name)]
    public class BluetoothPhoneTests : IClassFixture<BluetoothPhone>
    {
        private const string Unlocked = @"[workstation WORKSTATION-1] unlocked with the password of .\bob";
        private readonly BluetoothPhone _fixture;
        private PhoneSession Phone => _fixture.Phone;

        public BluetoothPhoneTests(BluetoothPhone fixture) => _fixture = fixture;

        [Fact]
        public async Task Unlock_button_and_ble_u_qr_unlock_the_workstation_over_bluetooth()
        {
            await _fixture.RestartAsync();

            Assert.Contains(Unlocked, await Phone.RunAsync("tap Unlock"));
            await Phone.RunAsync("tap Disconnect");
            await Phone.RunAsync($"link valvavan://authenticator/?action=ble-u&wid={_fixture.WorkstationId}&name=WORKSTATION-1");
            Assert.Contains(Unlocked, await Phone.RunAsync("tap 4"));
        }

        [Fact]
        public async Task The_list_shows_the_link_and_Disconnect_ends_it()
        {
            await _fixture.RestartAsync();
            await Phone.RunAsync("tap Unlock");
            Assert.Contains("Disconnecting will lock WORKSTATION-1.", Phone.Screen);

            var output = await Phone.RunAsync("tap Disconnect");

            Assert.Contains("[workstation WORKSTATION-1] the phone's link ended: locked", output);
            Assert.DoesNotContain("Button: Disconnect", Phone.Screen);
        }

        [Fact]
        public async Task Bluetooth_only_unlock_sends_the_server_qr_unlock_over_bluetooth()
        {
            await _fixture.RestartAsync();

            Assert.Contains(Unlocked, await _fixture.UnlockWithServerQrBluetoothOnlyAsync());
        }

        [Fact]
        public async Task Programmed_nfc_tag_holds_the_link_that_unlocks_the_workstation()
        {
            await _fixture.RestartAsync();
            // The server QR unlock moves carol to a cloud account: its workstation credential may configure NFC.
            await _fixture.UnlockWithServerQrBluetoothOnlyAsync();
            // NFC is configured for a linked workstation.
            if (!Phone.Screen.Contains("Button: Disconnect"))
                await Phone.RunAsync("tap Unlock");
            await _fixture.Server.CommandAsync("profile nfc on");
            await Phone.RunAsync("tap Profile");
            var accounts = await Phone.RunAsync("tap SSO accounts");
            await Phone.RunAsync("tap " + Regex.Match(accounts, @"Label: carol\s+(\d+)\. Button").Groups[1].Value);
            await Phone.WaitForAsync("NFC configuration");
            await Phone.RunAsync("tap NFC configuration");
            // Another code is refused with a message, and the scanner goes on to the next.
            Assert.Contains("ErrorToast", await Phone.RunAsync("scan hello"));
            await Phone.RunAsync("wait 4");
            await _fixture.Server.CommandAsync("enrol la bob");
            await Phone.RunAsync("scan " + _fixture.Server.Qr);

            var tag = JsonDocument.Parse(File.ReadAllText(Path.Combine(Phone.DataFolder, "nfc-tag.json"))).RootElement;
            var url = tag.GetProperty("Url").GetString()!;
            Assert.Equal($"valvavan://authenticator/?action=nfc-u&wid={_fixture.WorkstationId}", url);
            Assert.NotEqual(0xFF, tag.GetProperty("Auth0").GetInt32());

            await _fixture.RestartAsync();
            await Phone.RunAsync("link " + url);
            Assert.Contains(Unlocked, await Phone.RunAsync("tap 4"));
        }
    }
}
