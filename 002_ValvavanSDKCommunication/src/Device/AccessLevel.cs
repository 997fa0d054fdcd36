namespace Valvavan.SDK.Communication.Device
{
    /// <summary>
    /// The access byte of the device info reply, one requirement per bit from bit 0:
    /// link, new PIN, master key, PIN, button.
    /// </summary>
    public class AccessLevel
    {
        readonly byte _value;

        public AccessLevel(byte value)
        {
            _value = value;
        }

        public bool IsLinkRequired => (_value & 0x01) != 0;
        public bool IsNewPinRequired => (_value & 0x02) != 0;
        public bool IsMasterKeyRequired => (_value & 0x04) != 0;
        public bool IsPinRequired => (_value & 0x08) != 0;
        public bool IsButtonRequired => (_value & 0x10) != 0;
    }
}
