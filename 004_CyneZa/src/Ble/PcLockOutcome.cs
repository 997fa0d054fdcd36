using Valvavan.BLE.Common.Exceptions;

namespace CyneZa.Ble;

/// <summary>
/// When a failed workstation lock still counts as locking the PC.
/// </summary>
/// <remarks>
/// Two failures can only say the desktop went silent: the link closing, and a timeout. The link closing always
/// counts; a timeout counts when the link is no longer held or the desktop reports its lock screen. Any other
/// failure does not count.
/// </remarks>
public static class PcLockOutcome
{
    public static bool CountsAsLocked(
        Exception ex, bool isLinkHeld, bool desktopReportsLockScreen)
    {
        // Link closed is matched first, so it counts as locked whatever the two flags say. Any
        // TimeoutException, subclasses included, goes to the flag check.
        return ex switch
        {
            BleLinkClosedException => true,
            TimeoutException => !isLinkHeld || desktopReportsLockScreen,
            _ => false,
        };
    }
}
