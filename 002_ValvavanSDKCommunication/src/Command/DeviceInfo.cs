/*
 * Requests device information with the four-byte code 0xA004 and decodes the reply into firmware,
 * storage, access, PIN, battery, clock and license fields. The parser reads fixed offsets in
 * Result. Fields past byte 35 are decoded only when Result is long enough to hold them, so shorter
 * replies leave those fields at their defaults.
 */
using Valvavan.SDK.Communication.Device;
using System;
using System.Linq;
using System.Text;
using Valvavan.SDK.Communication.Utils;

namespace Valvavan.SDK.Communication.Command
{
    public class DeviceInfoReply : ReplyBase
    {
        public ushort LayoutVersion { get; }
        public ushort SizeOfInfoStructure { get; }
        public byte FirmwareDeviceType { get; }
        public Version FirmwareVersion { get; }
        public byte BootloaderDeviceType { get; }
        public Version BootloaderVersion { get; }
        public Version SoftDeviceVersion { get; }

        public string SerialNum { get; }

        public uint StorageTotalSize { get; }
        public uint StorageFreeSize { get; }

        public uint StorageTimestamp { get; }

        public AccessLevel AccessLevel { get; }
        public bool IsLockedByCode { get; }
        public bool IsLockedByPin { get; }
        public bool IsCanUnlock { get; }
        public byte UnlockAttemptsRemain { get; }

        public byte MinPinLength { get; }
        public byte PinAttemptsRemain { get; }

        public sbyte Battery { get; }
        public DateTime DeviceTime { get; }

        public ushort MaxMessageSize { get; }
        public ushort LicenseInfo { get; }

        public DeviceInfoReply(byte[] data) : base(data)
        {
            ushort firstTwoBytes = GetValueAsUInt16(data, 0, false);

            if (firstTwoBytes != 0xA005)
                throw new ValvavanException(ValvavanErrorCode.WrongReplyData);

            // Offsets 0 to 15 hold the layout version, the info size, the firmware and bootloader
            // device types each followed by three version bytes, and two 16-bit soft device
            // version parts.
            LayoutVersion = GetValueAsUInt16(Result, 0, true);
            SizeOfInfoStructure = GetValueAsUInt16(Result, 2, true);
            FirmwareDeviceType = Result[4];
            FirmwareVersion = new Version(Result[5], Result[6], Result[7]);
            BootloaderDeviceType = Result[8];
            BootloaderVersion = new Version(Result[9], Result[10], Result[11]);
            SoftDeviceVersion = new Version(GetValueAsUInt16(Result, 12, true), GetValueAsUInt16(Result, 14, true), 0);
            // Bytes 16 to 35 hold the serial number as UTF-8, and NUL padding is turned into
            // spaces and trimmed away.
            SerialNum = Encoding.UTF8.GetString(Result.Skip(16).Take(20).ToArray());
            // remove end-of-line markers
            SerialNum = SerialNum.Replace('\0', ' ');
            SerialNum = SerialNum.Trim();

            // if we failed to get Device ID set it to "NA"
            if (String.IsNullOrWhiteSpace(SerialNum))
                SerialNum = "NA";

            if (Result.Length >= 44)
            {
                StorageTotalSize = GetValueAsUInt32(Result, 36, true);
                StorageFreeSize = GetValueAsUInt32(Result, 40, true);
            }

            if (Result.Length >= 45)
            {
                AccessLevel = new AccessLevel(Result[44]);
            }

            if (Result.Length >= 47)
            {
                // Byte 46 packs two nibbles: 0x35 gives MinPinLength 3 from the high half and
                // PinAttemptsRemain 5 from the low half.
                PinAttemptsRemain = (byte)(Result[46] & 0x0F);
                MinPinLength = (byte)((Result[46] & 0xF0) >> 4);
            }

            if (Result.Length >= 48)
            {
                // The cast to sbyte makes raw values above 127 read as negative.
                Battery = (sbyte)Result[47];
            }

            if (Result.Length >= 52)
            {
                uint unixDeviceTime = GetValueAsUInt32(Result, 48, true);
                // Bytes 48 to 51 hold a Unix time that ConvertUtils turns into a DateTime.
                DeviceTime = ConvertUtils.UnixTimeToDateTime(unixDeviceTime);
            }

            if (Result.Length >= 54)
            {
                MaxMessageSize = GetValueAsUInt16(Result, 52, true);
            }

            if (Result.Length >= 56)
            {
                LicenseInfo = GetValueAsUInt16(Result, 54, true);
            }

            if (Result.Length >= 60)
            {
                // Lock flags come from byte 45: bit 0x40 is the code lock, 0x10 the PIN lock, 0x20
                // unlock allowed, and the low nibble the unlock attempts left. They are read only
                // when Result has at least 60 bytes.
                IsLockedByCode = (Result[45] & 0x40) != 0;
                IsLockedByPin = (Result[45] & 0x10) != 0;
                IsCanUnlock = (Result[45] & 0x20) != 0;
                UnlockAttemptsRemain = (byte)(Result[45] & 0x0F);
            }

            if (Result.Length >= 64)
            {
                StorageTimestamp = GetValueAsUInt32(Result, 60, true);
            }
        }
    }

    class DeviceInfoCommand : CommandBase
    {
        public DeviceInfoCommand()
        {
            Data = CreateData(MESSAGE_HEADER_LEN);
            PutValue((ushort)0xA004, true);
        }
    }
}
