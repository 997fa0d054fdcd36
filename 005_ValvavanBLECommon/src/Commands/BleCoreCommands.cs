namespace Valvavan.BLE.Common.Commands
{
    public enum BleCoreCommands : byte
    {
        /// <summary>
        /// Command carrying an RSSI (received signal strength indicator) update
        /// </summary>
        RssiUpdate = 100,

        /// <summary>
        /// Test command for verifying device communication
        /// </summary>
        Test = 101,

        /// <summary>
        /// Test command for sending large data packets
        /// </summary>
        LargeDataTest = 102,

        /// <summary>
        /// Device-initiated command to request disconnection from the host
        /// </summary>
        DisconnectRequest = 103,
    }
}
