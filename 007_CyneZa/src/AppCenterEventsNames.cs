/*
 * Holds the event-name strings passed as eventName to IAppCenterService.TrackEvent and
 * IDiagnosticService.TrackEvent, grouped by feature under short comment headings. The name a
 * report shows is the string value, not the constant's name, so editing a value changes what gets
 * recorded from then on. Nothing checks that values are unique, so two constants with the same
 * string would be reported as one event.
 */
namespace CyneZa;

/// <summary>
/// An entity that defines the names of event track events for AppCenter
/// </summary>
static class AppCenterEventsNames
{
    //PB events:
    internal const string SUCCESSFUL_PB_UNLOCK = "SuccessfulPBUnlock";
    internal const string FAILED_PB_UNLOCK = "FailedPBUnlock";
    internal const string SUCCESSFUL_PL_UNLOCK = "SuccessfulPLUnlock";
    internal const string FAILED_PL_UNLOCK = "FailedPLUnlock";
    internal const string SUCCESSFUL_WS_LOCK = "SuccessfulWsLock";

    //SSO events:
    internal const string SUCCESSFUL_SSO_SIGNIN = "SuccessfulSSOSignIn";
    internal const string FAILED_SSO_SIGNIN = "FailedSSOSignIn";
    internal const string SUCCESSFUL_SSO_REGISTRATION = "SuccessfulSSORegistration";
    internal const string FAILED_SSO_REGISTRATION = "FailedSSORegistration";

    //PL Automatic Renewal events
    internal const string SUCCESSFUL_PLA_RENEW = "SuccessfulPLARenew";
    internal const string FAILED_PLA_RENEW = "FailedPLARenew";

    //Vault events:
    internal const string SUCCESSFULLY_ADDED_PB_ACCOUNT = "SuccessfullyAddedPBAccount";
    /// <summary>
    /// Unlike the event names around it, this name has a PROPERTY suffix; TrackEvent's optional
    /// properties dictionary is the other place a string key can go.
    /// </summary>
    internal const string COUNT_OF_WORKSTATION_ACCOUNTS_PROPERTY = "CountOfWorkstationAccounts";
    internal const string FAILED_ADDING_PB_ACCOUNT = "FailedAddingPBAccount";
    internal const string SUCCESSFULLY_ADDED_PL_ACCOUNT = "SuccessfullyAddedPLAccount";
    internal const string FAILED_ADDING_PL_ACCOUNT = "FailedAddingPLAccount";
    internal const string EDITED_PB_ACCOUNT = "EditedPBAccount";
    internal const string DELETED_WS_ACCOUNT = "DeletedWsAccount";
    internal const string OFFLINE_PL_CODE_DISPLAYED = "OfflinePLCodeDisplayed";

    //OTP events:
    internal const string OTP_CODE_ADDED = "OTPCodeAdded";
    /// <summary>
    /// This has the same PROPERTY-suffixed form as CountOfWorkstationAccounts, here counting OTP
    /// accounts.
    /// </summary>
    internal const string COUNT_OF_OTP_ACCOUNTS_PROPERTY = "CountOfOTPAccounts";
    internal const string OTP_CODE_ADDED_MANUALLY = "OTPCodeAddedManually";
    internal const string OTP_CODE_EDITED = "OTPCodeEdited";
    internal const string OTP_CODE_COPIED = "OTPCodeCopied";
    internal const string OTP_CODE_DELETED = "OTPCodeDeleted";

    // Application events:
    internal const string DATA_IS_ERASED = "DataIsErased";
    internal const string PIN_CHANGED = "PINChanged";
    internal const string PIN_LOGIN = "PINLogIn";
    internal const string BIOMETRIC_LOGIN = "BiometricLogIn";
}
