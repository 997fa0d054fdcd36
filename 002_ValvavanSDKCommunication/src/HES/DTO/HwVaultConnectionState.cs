namespace Valvavan.SDK.Communication.HES.DTO
{
    /// <summary>
    /// The vault's connection state as the client keeps it in the device's user property
    /// CustomProperties.HW_CONNECTION_STATE_PROP; no caller names a value.
    /// </summary>
    public enum HwVaultConnectionState
    {
    }
}
