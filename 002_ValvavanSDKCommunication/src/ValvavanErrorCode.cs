/*
 * A single int-based error space for the SDK, split into numeric bands: firmware codes up to 0x1F,
 * crypto-library codes near 0xC7 to 0x012B, then the password manager, BLE, channel, HES server,
 * bootloader and client API blocks. With no explicit base type, values above 0xFF are valid, and
 * byte-sized device codes convert by a plain cast. Each region header states its range, so a new
 * code belongs inside the matching block's bounds. Two client names share one value.
 */
namespace Valvavan.SDK.Communication
{
    public enum ValvavanErrorCode
    {
        /// <summary>
        /// Zero means success, so an unset ValvavanErrorCode reads as Ok.
        /// </summary>
        Ok = 0x00,
        /// <summary>
        /// Firmware codes occupy 0x01 to 0x1F. Numbers in that span that are not listed, such as
        /// 0x08 or 0x10, cast to an unnamed value whose ToString is just the number.
        /// </summary>
        ERR_UNKNOWN_MESSAGE = 0x01,
        ERR_NOT_INITIALIZED = 0x02,
        ERR_ALREADY_INITIALIZED = 0x03,
        ERR_ENCRYPTION_REQ = 0x04,  // Device locked. Encryption channel required
        ERR_DEVICE_LOCKED_BY_PIN = 0x05,  // Device locked by PIN
        ERR_UNAUTHORIZED = 0x06,
        ERR_DEVICE_LOCKED_BY_CODE = 0x07,  // Device locked by activation code
        ERR_UNSUPPORTED = 0x09,
        ERR_MESSAGE_TOO_LONG = 0x0a,
        ERR_NO_ENCRYPTION = 0x0b,
        ERR_INVALID_PARAMETER = 0x0d,
        ERR_OPERATION_CANCELED = 0x0E,
        ERR_HARDWARE_FAULT = 0x0F,
        ERR_PIN_TOO_SHORT = 0x11,
        ERR_KEY_WRONG = 0x12,
        ERR_PIN_WRONG = 0x13,
        ERR_CHANNEL_BUSY = 0x15,
        ERR_TIMEOUT = 0x18,
        ERR_PIN_REQ = 0x19,
        ERR_BUTTON_REQ = 0x1A,
        ERR_PIN_NOT_SET = 0x1B,
        ERR_NO_DATA = 0x1C,
        ERR_NO_LICENSE = 0x1D,
        ERR_LICENSE_EXPIRED = 0x1E,
        ERR_INVALID_LICENSE = 0x1F,

        /// <summary>
        /// FwUnknownError at 0xC7 is just below the 0xC8 base of the crypto block, so it never
        /// equals a crypto-derived code.
        /// </summary>
        FwUnknownError                          = 0xC7,

        /// <summary>
        /// Each entry equals its CryptolibErrorCode namesake plus 0xC8; for example,
        /// ERR_SC_WRONG_SECRET is 0x09 + 0xC8 = 0xD1. A new crypto code needs a matching entry in
        /// both enums.
        /// </summary>
        ERR_SC_INVALID_PARAMS                   = 0xC9,
        ERR_SC_INVALID_LENGTH                   = 0xCA,
        ERR_SC_INVALID_PUBKEY                   = 0xCB,
        ERR_SC_INVALID_BUFSIZE                  = 0xCC,
        ERR_SC_INVALID_SO                       = 0xCD,
        ERR_SC_INVALID_STATE                    = 0xCE,
        ERR_SC_INVALID_PRIVKEY                  = 0xCF,
        ERR_SC_INVALID_SIGNATURE                = 0xD0,
        ERR_SC_WRONG_SECRET                     = 0xD1,             // ECIES only
        ERR_SC_NO_RNG_FUNCTION                  = 0xD2,

        /// <summary>
        /// This value lies outside the 0xC9 to 0xD2 band, so it cannot be mistaken for a listed
        /// crypto code.
        /// </summary>
        CryptolibUnknownError                   = 0x012B,

        #region Password Manager Errors   0x012E..0x0137

        /// <summary>
        /// Password manager codes are consecutive, and PmStorageIdIsInvalid takes the last slot of
        /// the stated range, so another code here would fall outside that range.
        /// </summary>
        PmPasswordCannotBeEmpty         = 0x012E,
        PmPasswordNameCannotBeEmpty     = 0x012F,
        PmPasswordNameAlreadyExists     = 0x0130,
        PmPasswordNotFound              = 0x0131,
        PmOtpSecretHasInvalidFormat     = 0x0132,
        PmLoginCannotBeEmpty            = 0x0133,
        PmInvalidFlagsMask              = 0x0134,
        PmStorageIdCannotBeEmpty        = 0x0135,
        PmTimestampCannotBeEmpty        = 0x0136,
        PmStorageIdIsInvalid            = 0x0137,
        #endregion

        #region BLE errors   0x0191..0x0198

        /// <summary>
        /// BLE codes fill all eight slots from 0x0191 to 0x0198 with no gaps.
        /// </summary>
        BleResponseTimeout          = 0x0191,
        BleConnectionNotConnected   = 0x0192,
        BleCharacteristicWriteError = 0x0193,
        BleSendError                = 0x0194,
        BleInvalidPacketNumber      = 0x0195,
        BlePacketParseError         = 0x0196,
        BleDisconnecting            = 0x0197,
        BleServiceError             = 0x0198,
        #endregion

        #region Channel erorrs  0x01F5..0x0208
        /// <summary>
        /// Channel codes are consecutive from 0x01F5 to 0x0208, twenty values in all. The blank
        /// line after ChannelNotFound does not break the numbering.
        /// </summary>
        ChannelVerificationFailed           = 0x01F5,
        ChannelNotVerified                  = 0x01F6,
        WrongReplyData                      = 0x01F7,
        WrongPayloadLength                  = 0x01F8,
        InvalidChannelNo                    = 0x01F9,
        MainChannelNotVerified              = 0x01FA,
        ChannelAlreadyVerified              = 0x01FB,
        ZeroChannelCannotBeVerfieid         = 0x01FC,
        RemoteSendError                     = 0x01FD,
        RemoteChannelNotVerified            = 0x01FE,
        DeviceNotConnectedToAnyHost         = 0x01FF,
        RemoteConnectionTimedOut            = 0x0200,
        ChannelNotFound                     = 0x0201,

        ChannelVerificationTimedOut         = 0x0202,
        ChannelVerificationInProgress       = 0x0203,
        InvalidMessageSignuture             = 0x0204,
        FailedToEstablishRemoteConnection   = 0x0205,
        ChannelInitializationFailed         = 0x0206,
        ChannelNotAuthorized                = 0x0207,
        ChannelNotInitialized               = 0x0208,
        #endregion
        #region HES server erorrs 0x0258..0x0276
        /// <summary>
        /// HES codes start at 0x0258. 0x025E is skipped, so HesDeviceNotFound is 0x025F. The block
        /// ends at 0x0271, leaving 0x0272 to 0x0276 free within the stated range.
        /// </summary>
        HesUnknownError             = 0x0258,
        HesNotConnected             = 0x0259,
        HesVerificationFailed       = 0x025A,
        HesConnectionNotInitialized = 0x025B,
        HesWorkstationNotApproved   = 0x025C,
        HesFailedEstablishRemoteDeviceConnection    = 0x025D,
        HesDeviceNotFound                   = 0x025F,
        HesEmptyDeviceAccessProfile         = 0x0260,
        HesEmptyMasterKey                   = 0x0261,
        HesDeviceAuthorizationFailed        = 0x0262,
        HesDeviceNotAssignedToAnyUser       = 0x0263,
        HesDeviceHubDisconnected            = 0x0264,
        HesAppHubDisconnected               = 0x0265,
        HesDeviceCompromised                = 0x0266,
        HesDeviceLocked                     = 0x0267,
        HesDeviceLinkedToAnotherServer      = 0x0268,
        HesDeviceWipedOnAnotherServer       = 0x0269,
        HesAlarm                            = 0x026A,
        HesUpdatedDeviceNull                = 0x026B,
        HesVaultWasManuallyWiped            = 0x026C,
        HesInvalidMasterKey                 = 0x026D,
        HesRecipientNotFound                = 0x026E,
        HesAuthorizationFailed              = 0x026F,
        HesWorkstationsRegisterLimitExceeded = 0x0270,
        HesRegistrationFailed               = 0x0271,
        #endregion

        #region Bootloader Errors  0x02BC..0x02F0

        /// <summary>
        /// Opens the bootloader band at 0x02BC.
        /// </summary>
        BootUnknownError                    = 0x02BC,

        /// <summary>
        /// These match FwBootCommandStatus by name, not by a fixed offset. BAD_SIGNATURE 0xE5 +
        /// 0x1DC gives 0x02C1, yet LOW_BATTERY 0xE1 maps to 0x02BF and WRITE_ERROR 0xE3 to 0x02BD,
        /// so any conversion must go name by name. BOOT_STATUS_OK has no entry here.
        /// </summary>
        BOOT_STATUS_WRITE_ERROR     = 0x02BD,       //701
        BOOT_STATUS_ERASE_REQ       = 0x02Be,       //702
        BOOT_STATUS_LOW_BATTERY     = 0x02BF,       //703
        BOOT_STATUS_PARTIAL         = 0x02C0,       //704
        BOOT_STATUS_BAD_SIGNATURE   = 0x02C1,       //705
        BOOT_STATUS_INVALID_ADDR    = 0x02C2,       //706
        BOOT_STATUS_CRC_ERROR       = 0x02C3,       //707
        BOOT_STATUS_ALREADY_SET     = 0x02C4,       //708
        BOOT_STATUS_HARDWARE        = 0x02C5,       //709
        BOOT_STATUS_WRONG_PARAMETER = 0x02C6,       //710
        /// <summary>
        /// FwUpdate codes jump to 0x02EE, leaving 0x02C7 to 0x02ED unnamed within the band.
        /// </summary>
        FwUpdateBootBadImageFile    = 0x02EE,       //750
        FwUpdateBootConnectFailed   = 0x02EF,       //751
        FwUpdateNoBootInImage       = 0x02F0,       //752
        #endregion

        #region Client API errors


        /// <summary>
        /// Client codes begin at 0x03E8, decimal 1000. The values 0x03ED, 0x03EE and 0x03F0 are not
        /// named.
        /// </summary>
        UnknownError = 0x03E8,
        ThirdPartyException = 0x03E9, // Exception raised from application callback
        StorageWriteError = 0x03EA, // Quite unlikely. Usually its device or connection problem
        DeviceAlreadyExists = 0x03EB, // Shouldn't have separate error code for that case.
        ChannelAlreadyExists = 0x03EC, // Shouldn't have separate error code for that case
        LongOperationNotFound = 0x03EF,
        DeviceIsLocked = 0x03F1,
        ButtonConfirmationTimeout = 0x03F2,
        NoConnectedUI = 0x03F3,
        AlreadyStarted = 0x03F4,
        DeviceNotAssignedToUser = 0x03F5,
        DeviceHasBeenWiped = 0x03F6,
        GetPinTimeout = 0x03F7,
        DeviceAuthorizationFailed = 0x03F8,
        DeviceInitializationTimeout = 0x03F9,
        DeviceDisconnected = 0x03FA,
        DeviceRemoved = 0x03FB,
        DeviceNotFound = 0x03FC, // Not actual device not found, but more like - there is way to have connectin to that device
        /// <summary>
        /// Shares 0x03FC with DeviceNotFound, so the two compare equal, a switch can list only one
        /// of them, and ToString of 0x03FC may return either name.
        /// </summary>
        RemoteDeviceNotFound = 0x03FC,
        WorkstationUnlockerConnectTimeout = 0x03fd,
        NoEmptyLicenseSlot = 0x03FE,
        DeviceInBootloaderMode = 0x03FF,
        DeviceIsBusy = 0x0400,
        RemoteDeviceCreationCancelled = 0x0401,
        GetActivationCodeTimeout = 0x0402,
        DeviceIsLockedByPin = 0x0403,
        DeviceIsLockedByCode = 0x0404,
        HesRequestTimeout = 0x0405,
        GetPasswordTimeout = 0x0406,
        FileCorruptOrPasswordIncorrect = 0x0407,
        UnknownFileVersion = 0x0408,
        LicenseAlreadyLoaded = 0x0409,
        FingerprintConfirmationTimeout = 0x040A,
        FingerprintOperationTimeout = 0x040B,
        HesAuthorizationApiUnavailable = 0x040C,
        CryptographyInvalidPassword = 0x040D, // Key or password does not open the encrypted data
        AuthFailed = 0x040E, // Authentication tag of AEAD-sealed data does not match
        ConnectionFailed = 0x040F,
        RegistrationFailed = 0x0410,
        ProcessingError = 0x0411,
        InvalidCredentialsProvided = 0x0412,
        LicenseNotSet = 0x0413,
        /// <summary>
        /// At 0x0414, this is the largest value in the enum.
        /// </summary>
        HesPcUnlockDisconnected = 0x0414,
        #endregion
    }
}
