namespace Valvavan.SDK.Communication
{
    /// <summary>
    /// Without providing default ID Provider, Communication Manager won't be able to create Ids using DefaultIdProvider.CreateConnectionId() call
    /// </summary>
    public enum DefaultConnectionIdProvider : byte
    {
        /// <summary>
        /// Provides Undefined Connection ID
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Provides Connection ID for CSR connection
        /// </summary>
        Csr = 1,
        /// <summary>
        /// Provides Connection ID for Windows Ble conenction
        /// </summary>
        WinBle = 2,
        /// <summary>
        /// Provides Connection ID for USB connection
        /// </summary>
        Usb = 3,
        /// <summary>
        /// Provides Connection ID for NFC connection
        /// </summary>
        NFC = 4,
        /// <summary>
        /// Provides Connection ID for Mobile connection
        /// </summary>
        Mobile = 5,
    }
}
