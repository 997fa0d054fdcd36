namespace CyneZa.Ble;

/// <summary>
/// Which localized message a failed workstation unlock shows the user.
/// </summary>
public static class WorkstationUnlockFailureMessage
{
    public const string Rejected             = "Exception.PcUnlock.PCFailure";
    public const string OfflineCodeFailure   = "Exception.PcUnlock.OfflineCodeFailure";
    public const string NotReady             = "Exception.PcUnlock.NotReady";
    public const string NotCompleted         = "Exception.PcUnlock.NotCompleted";
    public const string PasswordlessNotEnrolled = "Exception.PcUnlock.PasswordlessNotEnrolled";

    /// <summary>
    /// UnknownError or any unlisted value maps to null, leaving the caller to choose a message.
    /// NoResponse carries the same key as BleFailureMessage.NoResponse. A null code never outranks
    /// the server failure.
    /// </summary>
    public static string? KeyFor(BleCommandErrorCodes errorCode) => errorCode switch
    {
        BleCommandErrorCodes.PCUnlockFailure          => Rejected,
        BleCommandErrorCodes.UpdateOfflineCodeFailure => OfflineCodeFailure,
        BleCommandErrorCodes.NotReady                 => NotReady,
        BleCommandErrorCodes.LogonNotCompleted        => NotCompleted,
        BleCommandErrorCodes.PasswordlessNotEnrolled  => PasswordlessNotEnrolled,
        BleCommandErrorCodes.NoResponse               => "Exception.PcUnlock.NoResponse",
        _                                             => null,
    };

    /// <summary>
    /// Whether a received workstation failure outranks the server failure it arrived with.
    /// </summary>
    /// <remarks>
    /// A logon that has not completed and a missing passwordless enrolment both do; every other code does not.
    /// </remarks>
    public static bool OutranksServerFailure(BleCommandErrorCodes? errorCode) => errorCode is
        BleCommandErrorCodes.LogonNotCompleted or
        BleCommandErrorCodes.PasswordlessNotEnrolled;
}
