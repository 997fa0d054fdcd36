using Valvavan.SDK.Communication.Device;
using System;

namespace Valvavan.SDK.Communication.Interfaces
{
    /// <summary>
    /// A connected vault as the client sees it.
    /// </summary>
    public interface IDevice
    {
        string SerialNo { get; }
        string Mac { get; }
        sbyte Battery { get; }
        Version FirmwareVersion { get; }
        Version BootloaderVersion { get; }

        bool IsLocked { get; }
        bool IsLockedByPin { get; }
        bool IsLockedByCode { get; }
        bool IsCanUnlock { get; }
        AccessLevel AccessLevel { get; }

        uint StorageTimestamp { get; }
        uint StorageTotalSize { get; }
        uint StorageFreeSize { get; }
        byte UnlockAttemptsRemain { get; }
        byte MinPinLength { get; }
        byte PinAttemptsRemain { get; }
        DateTime DeviceTime { get; }
        ushort MaxMessageSize { get; }

        T GetUserProperty<T>(string name);
    }
}
