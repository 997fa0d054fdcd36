namespace Valvavan.SDK.Communication
{
    public enum DefaultDeviceChannel : byte
    {
        /// <summary>
        /// Each value is a single bit (1, 2, 4), and no channel is 0.
        /// </summary>
        Main = 0x01,
        /// <summary>
        /// User interface channel
        /// </summary>
        UI = 0x02,
        HES = 0x04
    }
}
