namespace Valvavan.SDK.Communication
{
    public enum WorkstationEventType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 names no event type.
        /// </summary>
        ServiceStarted = 1,
        ServiceStopped = 2,

        DeviceConnect = 3,
        DeviceDisconnect = 4,
        DeviceDeleted = 5,

        RFIDAdapterPlugged = 6,
        RFIDAdapterUnplugged = 7,

        HESConnected = 8,
        HESDisconnected = 9,

        DonglePlugged = 10,
        DongleUnplugged = 11,

        ComputerLogon = 12,
        ComputerLogoff = 13,
        ComputerLock = 14,
        ComputerUnlock = 15,

        RemoteConnect = 16,
        RemoteDisconnect = 17,

        SoftwareUpdate = 18, // value = Data

        CredentialsUpdated = 19,
        CredentialsUsed = 20,

        DeviceLocked = 21,
        /// <summary>
        /// Values 23 to 30 are unassigned; the members after this one jump to 31 to 33.
        /// </summary>
        DevicePendingUnlock = 22,

        /// <summary>
        /// Added to comply with the server side. Shouldn't be used on the client
        /// </summary>
        CredentialsUsed_Login = 31,
        /// <summary>
        /// Added to comply with the server side. Shouldn't be used on the client
        /// </summary>
        CredentialsUsed_Password = 32,
        /// <summary>
        /// Added to comply with the server side. Shouldn't be used on the client
        /// </summary>
        CredentialsUsed_Otp = 33,
    }
}
