// Stand-in for a workstation in the phone's Bluetooth range (a peer of the Plugin.BLE stand-in radio,
// BleStandIn): it advertises the service of Valvavan.BLE.Common.BleDefines with its workstation id and
// answers the BleProtocol commands the phone writes - unlock with password (0x01), unlock with a
// virtual smart card (0x02), offline codes (0x03), lock (0x04), RSSI (100) - checking each unlock
// against the accounts and cards it was given, and reports its desktop status (200, CanLogon while
// locked) and may ask the phone to disconnect (103). In memory; what it holds is loaded from a JSON file.
using System.Text;
using System.Text.Json;
using Plugin.BLE.Abstractions;
using Valvavan.BLE.Common;
using Valvavan.BLE.Common.Commands;

namespace Plugin.BLE
{
    public sealed class StandInWorkstation
    {
        /// <summary>A virtual smart card the workstation provisioned for a phone.</summary>
        public sealed class Card
        {
            public string User { get; set; } = "";
            public string Domain { get; set; } = "";
            public string Pin { get; set; } = "";
            public string PhoneId { get; set; } = "";
        }

        private StandInDevice _device;
        private StandInCharacteristic _characteristic;
        private bool _unlockedByPhone;

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "WORKSTATION-1";

        /// <summary>Windows accounts: login → password.</summary>
        public Dictionary<string, string> Accounts { get; set; } = new(StringComparer.OrdinalIgnoreCase);

        public List<Card> Cards { get; set; } = new();

        public bool Locked { get; set; } = true;

        /// <summary>Per phone id: the HOTP secret of the offline codes the phone last sent.</summary>
        public Dictionary<string, string> OfflineCodes { get; } = new();

        /// <summary>The workstation the JSON file describes (Id, Name, Accounts, Cards), or null when there is no file.</summary>
        public static StandInWorkstation Load(string path) =>
            File.Exists(path) ? JsonSerializer.Deserialize<StandInWorkstation>(File.ReadAllText(path)) : null;

        /// <summary>Starts advertising: the phone's scans find it from now on.</summary>
        public StandInWorkstation PutInRange()
        {
            var idData = new byte[18];
            idData[0] = 0xC8;
            idData[1] = 0xFF;
            Id.ToByteArray().CopyTo(idData, 2);
            _device = BleStandIn.AddDevice(Guid.NewGuid(), Name, new[]
            {
                new AdvertisementRecord(AdvertisementRecordType.UuidsComplete16Bit, new byte[] { 0xFF, 0xC8 }),
                new AdvertisementRecord(AdvertisementRecordType.ServiceData, idData),
            });
            _characteristic = _device.AddService(BleDefines.ServiceUuid).AddCharacteristic(BleDefines.CharacteristicUuid,
                CharacteristicPropertyType.Read | CharacteristicPropertyType.Write | CharacteristicPropertyType.Notify);
            _characteristic.ReadValue = StatusPacket();
            _characteristic.Written += OnWritten;
            _characteristic.Subscribed += () => _characteristic.Notify(StatusPacket());
            _device.LinkClosed += OnLinkClosed;
            Say($"advertising workstation {Id}");
            return this;
        }

        public bool IsLinked => _device?.State == DeviceState.Connected;

        /// <summary>The workstation leaves the link (DisconnectRequest, 103).</summary>
        public void RequestDisconnect(string reason) =>
            _characteristic.Notify(new DisconnectRequestCommand(reason).CreateMessageData());

        /// <summary>The user locks or unlocks at the workstation itself; the phone is told the new status.</summary>
        public void SetLocked(bool locked)
        {
            Locked = locked;
            _characteristic.ReadValue = StatusPacket();
            _characteristic.Notify(StatusPacket());
        }

        private byte[] StatusPacket() =>
            new BleOutgoingCommand((byte)BleCoreCommands.DesktopStatusNotification, new[] { (byte)(Locked ? 1 : 0) }, false).CreateMessageData();

        private void OnWritten(byte[] data)
        {
            var message = new BleIncomingMessage(data);
            var fields = Encoding.UTF8.GetString(message.Payload).Split('\0');
            BleIncomingCommandResponse response;
            switch (message.CommandCode)
            {
                case 0x01: // name, login (".\user" or "DOMAIN\user" as Windows takes it), password, routing id
                    response = Accounts.TryGetValue(fields[1][(fields[1].LastIndexOf('\\') + 1)..], out var password) && password == fields[2]
                        ? Unlock(message.CommandCode, $"password of {fields[1]} from '{fields[0]}'")
                        : Refuse(message.CommandCode, $"wrong password for {fields[1]}");
                    break;
                case 0x02: // user, domain, pin, phone id, routing id
                    response = Cards.Any(c => string.Equals(c.User, fields[0], StringComparison.OrdinalIgnoreCase)
                                              && string.Equals(c.Domain ?? "", fields[1], StringComparison.OrdinalIgnoreCase)
                                              && c.Pin == fields[2] && c.PhoneId == fields[3])
                        ? Unlock(message.CommandCode, $"virtual smart card of {fields[0]} (phone {fields[3]})")
                        : Refuse(message.CommandCode, $"no card of {fields[0]} with that PIN for phone {fields[3]}");
                    break;
                case 0x03: // request id, phone id, offline id, HOTP secret, code length, count, pin, user, domain
                    OfflineCodes[fields[1]] = fields[3];
                    Say($"offline codes updated for {fields[7]} (phone {fields[1]}, offline id {fields[2]}, {fields[5]} codes of {fields[4]} digits)");
                    response = new BleIncomingCommandResponse(message.CommandCode);
                    break;
                case 0x04:
                    Say("locked by the phone");
                    _unlockedByPhone = false;
                    SetLocked(true);
                    response = new BleIncomingCommandResponse(message.CommandCode);
                    break;
                case (byte)BleCoreCommands.RssiUpdate:
                    return;
                default:
                    response = new BleIncomingCommandResponse(message.CommandCode, 0, "Unknown command");
                    break;
            }

            if (message.IsResponseExpected)
                _characteristic.Notify(response.MessageData);
        }

        /// <summary>A session the phone unlocked is locked again when the phone's link ends.</summary>
        private void OnLinkClosed()
        {
            if (!_unlockedByPhone)
                return;
            _unlockedByPhone = false;
            Say("the phone's link ended: locked");
            SetLocked(true);
        }

        private BleIncomingCommandResponse Unlock(byte commandCode, string how)
        {
            if (!Locked)
                return Refuse(commandCode, "already unlocked", 3);
            Say("unlocked with the " + how);
            _unlockedByPhone = true;
            SetLocked(false);
            return new BleIncomingCommandResponse(commandCode);
        }

        private BleIncomingCommandResponse Refuse(byte commandCode, string reason, uint errorCode = 1)
        {
            Say("unlock refused: " + reason);
            return new BleIncomingCommandResponse(commandCode, errorCode, reason);
        }

        private void Say(string message) => Console.WriteLine($"  [workstation {Name}] {message}");
    }
}
