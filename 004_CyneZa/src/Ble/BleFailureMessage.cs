using Valvavan.BLE.Common.Exceptions;

namespace CyneZa.Ble;

/// <summary>
/// Which localized message a BLE transport failure shows the user, named by the transport fault that would
/// otherwise surface as the raw exception text.
/// </summary>
public static class BleFailureMessage
{
    /// <summary>
    /// The connection to the workstation could not be made, or its status is unknown.
    /// </summary>
    public const string DeviceConnection = "Exception.DeviceConnection";

    /// <summary>
    /// The peer never answered, or the link closed before it did.
    /// </summary>
    public const string NoResponse = "Exception.PcUnlock.NoResponse";

    /// <summary>
    /// The message key for a failed transport exchange, or null for any other failure.
    /// </summary>
    public static string? KeyFor(Exception ex) => ex switch
    {
        DesktopStatusUnknownException
            or DeviceConnectTimeoutException
            or WorkstationConnectFailedException => DeviceConnection,
        BleResponseTimeoutException
            or BleLinkClosedException => NoResponse,
        _ => null,
    };
}
