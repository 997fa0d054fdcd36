/*
 * Captures a snapshot of a hardware vault's state for the server, copied from an IDevice:
 * identity, battery, lock flags, access-level requirements, storage figures, attempt counters and
 * device time. Every constructor sets Version to CurrentVersion. The parameterless one leaves
 * everything else at defaults. The pinHash overload first runs the IDevice copy through
 * constructor chaining, then adds PinHash.
 */
using Valvavan.SDK.Communication.Interfaces;
using System;

namespace Valvavan.SDK.Communication.HES.DTO
{
    public class HwVaultInfoFromClientDTO
    {
        public const string CurrentVersion = "1.0.0.0";

        public HwVaultInfoFromClientDTO()
        {
            Version = CurrentVersion;
        }

        public HwVaultInfoFromClientDTO(IDevice device)
        {
            Version = CurrentVersion;

            VaultSerialNo = device.SerialNo;
            Battery = device.Battery;
            // Stored as text via ToString, unlike BootloaderVersion further down, which keeps its
            // Version type.
            FirmwareVersion = device.FirmwareVersion.ToString();

            IsLocked = device.IsLocked;
            IsLockedByPin = device.IsLockedByPin;
            IsLockedByCode = device.IsLockedByCode;
            IsCanUnlock = device.IsCanUnlock;

            // The five requirement flags are flattened from device.AccessLevel into top-level
            // fields of this object.
            IsLinkRequired = device.AccessLevel.IsLinkRequired;
            IsNewPinRequired = device.AccessLevel.IsNewPinRequired;
            IsMasterKeyRequired = device.AccessLevel.IsMasterKeyRequired;
            IsPinRequired = device.AccessLevel.IsPinRequired;
            IsButtonRequired = device.AccessLevel.IsButtonRequired;

            Mac = device.Mac;
            StorageTimestamp = device.StorageTimestamp;
            StorageTotalSize = device.StorageTotalSize;
            StorageFreeSize = device.StorageFreeSize;
            BootloaderVersion = device.BootloaderVersion;
            UnlockAttemptsRemain = device.UnlockAttemptsRemain;
            MinPinLength = device.MinPinLength;
            PinAttemptsRemain = device.PinAttemptsRemain;
            DeviceTime = device.DeviceTime;
            MaxMessageSize = device.MaxMessageSize;
            // The connection state is read from a user property stored on the device under this
            // key, not from a direct IDevice member.
            ConnectionState = device.GetUserProperty<HwVaultConnectionState>("HDZ_HardwareVaultConnectionState");
        }

        public HwVaultInfoFromClientDTO(IDevice device, byte[] pinHash)
            :this(device)
        {
            // PinHash is set only by this overload; the other constructors leave it null.
            PinHash = pinHash;
        }


        public string Version { get; set; }
        
        public string VaultSerialNo { get; set; }

        public sbyte Battery { get; set; }

        public string FirmwareVersion { get; set; }

        public bool IsLocked { get; set; }

        public bool IsLockedByPin { get; set; }

        public bool IsLockedByCode { get; set; }

        public bool IsCanUnlock { get; set; }


        public bool IsLinkRequired { get; set; }

        public bool IsNewPinRequired { get; set; }

        public bool IsMasterKeyRequired { get; set; }

        public bool IsPinRequired { get; set; }

        public bool IsButtonRequired { get; set; }


        public string Mac { get; set; }

        public uint StorageTotalSize { get; set; }

        public uint StorageFreeSize { get; set; }

        public Version BootloaderVersion { get; set; }

        public uint StorageTimestamp { get; set; }

        public byte UnlockAttemptsRemain { get; set; }

        public byte MinPinLength { get; set; }

        public byte PinAttemptsRemain { get; set; }

        public DateTime DeviceTime { get; set; }

        public ushort MaxMessageSize { get; set; }

        public HwVaultConnectionState ConnectionState { get; set; }

        public byte[] PinHash { get; set; }
    }
}
