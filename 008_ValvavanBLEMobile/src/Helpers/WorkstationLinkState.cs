namespace Valvavan.BLE.Mobile.Helpers
{
    /// <summary>
    /// Workstation status on a BLE link.
    /// </summary>
    public enum WorkstationLinkState
    {
        /// <summary>
        /// NoLink is 0, so it is also the enum's default value.
        /// </summary>
        NoLink     = 0,
        Unknown    = 1,
        CanLogon   = 2,
        CannotLogon = 3
    }
}
