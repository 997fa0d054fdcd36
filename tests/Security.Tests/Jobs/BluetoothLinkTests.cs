using CyneZa.Interfaces.Services;
using CyneZa.Models.Workstations;
using CyneZa.Modules.Ble;
using CyneZa.Modules.Ble.Commands;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Security.Tests.App;
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Exceptions;
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using Xunit;

namespace Security.Tests.Jobs
{
    /// <summary>
    /// The Bluetooth link through the app's own BLE classes (BluetoothService over the app's BleCentralAdapter, and
    /// WorkstationBleOperationsService) against a stand-in workstation in range of the stand-in radio.
    /// </summary>
    public class BluetoothLinkTests
    {
        private readonly StandInWorkstation _workstation = new StandInWorkstation
        {
            Accounts = new() { ["bob"] = "S3cret!" },
            Cards = { new StandInWorkstation.Card { User = "bob", Domain = "CORP", Pin = "123456", PhoneId = "phone-1" } },
        }.PutInRange();

        private readonly BluetoothService _bluetooth;
        private readonly Fake<IVscWsCredentialsService> _vsc = Fake<IVscWsCredentialsService>.Create();

        public BluetoothLinkTests()
        {
            var permission = Fake<IPermissionService>.Create();
            permission.Returns[nameof(IPermissionService.RequestBluetoothPermissionAsync)] = true;
            _bluetooth = new BluetoothService(new BleCentralAdapter(), Fake<IBleDeviceInfo>.Create().Object, permission.Object,
                NullLogger<BluetoothService>.Instance);
        }

        private WorkstationBleOperationsService Operations()
        {
            var phone = Fake<IPhoneInfoService>.Create();
            phone.Returns[nameof(IPhoneInfoService.GetId)] = "phone-1";
            phone.Returns[nameof(IPhoneInfoService.GetPhoneName)] = "Phone";
            _vsc.Returns[nameof(IVscWsCredentialsService.GetPinAsync)] = "123456";
            return new WorkstationBleOperationsService(_bluetooth, _vsc.Object, Fake<IPasswordBasedWsCredentialsService>.Create().Object,
                Fake<IWorkstationAccountsService>.Create().Object, phone.Object, Fake<ISSOAccountSynchronizationService>.Create().Object,
                Fake<IWorkstationOperationStateService>.Create().Object, Fake<INotificationPermissionService>.Create().Object,
                Fake<ILinkNotificationCoordinator>.Create().Object, NullLogger<WorkstationBleOperationsService>.Instance);
        }

        private WorkstationCredentialParams Card() => new WorkstationCredentialParams(
            new VscWsCredentialsModel { Id = "card-1", UserName = "bob", Domain = "CORP", OfflineId = 'A' },
            new WorkstationAccountModel { WorkstationId = _workstation.Id.ToString(), DesktopName = _workstation.Name });

        [Fact]
        public async Task Card_unlock_over_bluetooth_then_offline_codes_are_updated()
        {
            var result = await Operations().UnlockWorkstationAsync(Card());

            Assert.True(result.Success, result.ResultTitle);
            Assert.False(_workstation.Locked);
            Assert.True(_workstation.OfflineCodes.ContainsKey("phone-1"));
            Assert.Contains(_vsc.Calls, c => c.Name == nameof(IVscWsCredentialsService.UpdateHotpSecret));
        }

        [Fact]
        public async Task Card_with_a_wrong_pin_is_refused_and_the_workstation_stays_locked()
        {
            var operations = Operations();
            _vsc.Returns[nameof(IVscWsCredentialsService.GetPinAsync)] = "000000";

            var result = await operations.UnlockWorkstationAsync(Card());

            Assert.False(result.Success);
            Assert.True(_workstation.Locked);
        }

        [Fact]
        public async Task Lock_without_a_link_fails()
        {
            var result = await Operations().LockWorkstationAsync(_workstation.Id);

            Assert.False(result.Success);
        }

        [Fact]
        public async Task Desktop_status_from_the_workstation_updates_CanLogon()
        {
            await _bluetooth.InitializeAsync();
            await _bluetooth.ConnectToWorkstationAsync(_workstation.Id);
            Assert.True(_bluetooth.GetCanLogon(_workstation.Id));
            var changed = new TaskCompletionSource<bool>();
            _bluetooth.CanLogonChanged += (_, e) => changed.TrySetResult(e.CanLogon);

            _workstation.SetLocked(false);

            Assert.False(await changed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(_bluetooth.GetCanLogon(_workstation.Id));
        }

        [Fact]
        public async Task Disconnect_request_from_the_workstation_ends_the_link()
        {
            await _bluetooth.InitializeAsync();
            await _bluetooth.ConnectToWorkstationAsync(_workstation.Id);
            var disconnected = new TaskCompletionSource<Guid>();
            _bluetooth.DeviceDisconnected += (_, id) => disconnected.TrySetResult(id);

            _workstation.RequestDisconnect("user signed out");

            Assert.Equal(_workstation.Id, await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(_bluetooth.IsConnectedToDevice(_workstation.Id));
        }

        /// <summary>A workstation that takes the phone's writes and never answers them.</summary>
        private static (StandInDevice Device, List<byte[]> Written, Guid Id) SilentWorkstation()
        {
            var id = Guid.NewGuid();
            var idData = new byte[18];
            idData[0] = 0xC8;
            idData[1] = 0xFF;
            id.ToByteArray().CopyTo(idData, 2);
            var device = BleStandIn.AddDevice(Guid.NewGuid(), "SILENT", new[]
            {
                new AdvertisementRecord(AdvertisementRecordType.UuidsComplete16Bit, new byte[] { 0xFF, 0xC8 }),
                new AdvertisementRecord(AdvertisementRecordType.ServiceData, idData),
            });
            var characteristic = device.AddService(BleDefines.ServiceUuid).AddCharacteristic(BleDefines.CharacteristicUuid,
                CharacteristicPropertyType.Write | CharacteristicPropertyType.Notify);
            var written = new List<byte[]>();
            characteristic.Written += data => { lock (written) written.Add(data); };
            characteristic.Subscribed += () => characteristic.Notify(new byte[] { 0x00, 0x01, 0x00, 200, 0x01 });
            return (device, written, id);
        }

        [Fact]
        public async Task Unlock_command_is_framed_with_its_code_and_nul_separated_fields()
        {
            var (device, written, id) = SilentWorkstation();
            await _bluetooth.InitializeAsync();
            var connection = await _bluetooth.ConnectToWorkstationAsync(id);

            var pending = connection.SendCommandAsync(new PcUnlockWithPasswordCommand("Phone", @".\bob", "pw", "r1"));
            for (var i = 0; i < 50 && !written.ToArray().Any(p => p[3] == 0x01); i++)
                await Task.Delay(100);
            device.DropLink("test over");
            await Assert.ThrowsAsync<BleLinkClosedException>(() => pending);

            var packet = written.Single(p => p[3] == 0x01);
            var payload = System.Text.Encoding.UTF8.GetBytes("Phone\0.\\bob\0pw\0r1");
            Assert.Equal(new byte[] { BleProtocol.FLAG_RESPONSE_EXPECTED, (byte)payload.Length, 0, 0x01 }.Concat(payload), packet);
        }

        [Fact]
        public async Task Command_without_an_answer_times_out_and_the_link_stays()
        {
            var (device, _, id) = SilentWorkstation();
            await _bluetooth.InitializeAsync();
            var connection = await _bluetooth.ConnectToWorkstationAsync(id);

            await Assert.ThrowsAsync<BleResponseTimeoutException>(() => connection.SendCommandAsync(new PcLockCommand()));
            Assert.True(connection.IsConnected);
            device.DropLink("test over");
        }

        [Fact]
        public async Task Lost_link_is_seen_by_the_service()
        {
            var (device, _, id) = SilentWorkstation();
            await _bluetooth.InitializeAsync();
            await _bluetooth.ConnectToWorkstationAsync(id);

            BleStandIn.RemoveDevice(device);

            Assert.False(_bluetooth.IsConnectedToDevice(id));
        }
    }
}
