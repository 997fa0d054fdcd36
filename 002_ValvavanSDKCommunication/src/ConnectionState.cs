namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// Current communication state with Valvavan device
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Zero, so an unset ConnectionState field reads as NotConnected.
        /// </summary>
        NotConnected = 0,
        Connected = 1,
        Error = 2
    }
}
