/*
 * Byte-sized BLE command identifiers: the unlock, offline-code and lock commands use 0x01–0x04,
 * and the RSSI update uses 100.
 */
using CyneZa.Models;

namespace CyneZa.Modules.Ble.Commands
{
    internal enum BleCommands : byte
    {
        PcUnlockWithPassword = 0x01,
        PcUnlockWithVsc = 0x02,
        UpdateOfflineCodes = 0x03,
        PcLock = 0x04,
        RssiUpdate = 100,
    }
}
