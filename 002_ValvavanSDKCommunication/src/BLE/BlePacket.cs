namespace Valvavan.SDK.Communication.BLE
{
    /// <summary>
    /// One BLE packet: a 3-byte header (packet number, channel, flags: bit 0 flip bit,
    /// bit 1 last packet) and 16 bytes of message data.
    /// </summary>
    public class BlePacket
    {
        public byte[] Data { get; } = new byte[19];

        public int N
        {
            get => Data[0];
            set => Data[0] = (byte)value;
        }

        public int C
        {
            get => Data[1];
            set => Data[1] = (byte)value;
        }

        public bool F
        {
            set => Data[2] = (byte)(value ? Data[2] | 0x01 : Data[2] & ~0x01);
        }

        public bool L
        {
            set => Data[2] = (byte)(value ? Data[2] | 0x02 : Data[2] & ~0x02);
        }
    }
}
