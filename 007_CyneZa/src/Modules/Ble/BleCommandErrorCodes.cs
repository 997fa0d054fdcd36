/*
 * Numeric error codes for failed BLE commands, held as unsigned 32-bit values.
 */
using System.Threading.Channels;

namespace CyneZa.Modules.Ble
{
    internal enum BleCommandErrorCodes : uint
    {
        UnknownError = 0,
        PCUnlockFailure = 1,
        UpdateOfflineCodeFailure = 2,
        NotReady = 3,
        NoResponse = 100,
    }
}
