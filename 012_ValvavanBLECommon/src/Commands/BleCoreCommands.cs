namespace Valvavan.BLE.Common.Commands
{
    public enum BleCoreCommands : byte
    {
        /// <summary>
        /// Codes start at 100, and DesktopStatusNotification uses 200, all within one byte.
        /// </summary>
        RssiUpdate = 100,       // Peripheral/Central -> Central/Peripheral: update RSSI info
        Test = 101,             // Central -> Peripheral: test command
        LargeDataTest = 102,    // Central -> Peripheral: large data test command
        DisconnectRequest = 103,// Peripheral -> Central: request to disconnect
        DesktopStatusNotification = 200, // Desktop status notification
    }
}
