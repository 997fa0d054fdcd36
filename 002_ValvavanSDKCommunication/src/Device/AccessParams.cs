namespace Valvavan.SDK.Communication.Device
{
    /// <summary>
    /// The device's access profile: when the master key, PIN and button are required
    /// (on bond, on channel, on connect), PIN limits and expiration periods in seconds.
    /// </summary>
    public class AccessParams
    {
        public bool MasterKey_Bond { get; set; }
        public bool MasterKey_Connect { get; set; }
        public bool MasterKey_Channel { get; set; }

        public bool Pin_Bond { get; set; }
        public bool Pin_Connect { get; set; }
        public bool Pin_Channel { get; set; }

        public bool Button_Bond { get; set; }
        public bool Button_Connect { get; set; }
        public bool Button_Channel { get; set; }

        public int PinMinLength { get; set; }
        public int PinMaxTries { get; set; }

        public int MasterKeyExpirationPeriod { get; set; }
        public int PinExpirationPeriod { get; set; }
        public int ButtonExpirationPeriod { get; set; }

        /// <summary>
        /// Requirement byte as the device reads it: bit 0 bond, bit 1 channel, bit 2 connect.
        /// </summary>
        public byte MasterKeyReq => ToReq(MasterKey_Bond, MasterKey_Channel, MasterKey_Connect);
        public byte PinReq => ToReq(Pin_Bond, Pin_Channel, Pin_Connect);
        public byte ButtonReq => ToReq(Button_Bond, Button_Channel, Button_Connect);

        static byte ToReq(bool bond, bool channel, bool connect)
        {
            return (byte)((bond ? 1 : 0) | (channel ? 2 : 0) | (connect ? 4 : 0));
        }
    }
}
