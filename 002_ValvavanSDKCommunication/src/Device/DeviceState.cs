/*
 * Holds a mutable snapshot of a device's reported status: battery, signal, button, access level
 * and lock data. IsLocked is derived and is true when either the code lock flag or the pin lock
 * flag is set.
 */
namespace Valvavan.SDK.Communication.Device
{
    public class DeviceState
    {
        public sbyte Battery { get; set; }
        public sbyte Rssi { get; set; }

        public byte StorageUpdateCounter { get; set; }

        public ButtonPressCode Button { get; set; }
        /// <summary>
        /// Starts at 0xFF until a value is assigned.
        /// </summary>
        public byte RawButton { get; set; } = 0xFF;

        public AccessLevel AccessLevel { get; set; }

        public sbyte OtherConnections { get; set; }

        public bool IsLocked
        {
            get
            {
                return IsLockedByCode || IsLockedByPin;
            }
        }

        // Code
        public bool IsLockedByCode { get; set; }

        // Pin
        public bool IsLockedByPin { get; set; }
        public bool IsCanUnlock { get; set; }
        public byte PinAttemptsRemain { get; set; }
        public byte UnlockAttemptsRemain { get; set; }
    }
}
