namespace CyneZa.Ble;

/// <summary>
/// The device's command result codes, narrowed to the failures this client acts on.
/// </summary>
/// <remarks>
/// A typed enum so the verdicts can be matched exhaustively.
/// </remarks>
public enum BleCommandErrorCodes : uint
{
    /// <summary>
    /// A failure this client does not distinguish.
    /// </summary>
    UnknownError = 0,

    /// <summary>
    /// The workstation rejected the unlock.
    /// </summary>
    PCUnlockFailure = 1,

    /// <summary>
    /// The offline code could not be updated.
    /// </summary>
    UpdateOfflineCodeFailure = 2,

    /// <summary>
    /// The workstation was not ready for the unlock.
    /// </summary>
    NotReady = 3,

    /// <summary>
    /// The logon has not completed.
    /// </summary>
    LogonNotCompleted = 5,

    /// <summary>
    /// No passwordless enrolment exists.
    /// </summary>
    PasswordlessNotEnrolled = 6,

    /// <summary>
    /// The peer never answered.
    /// </summary>
    NoResponse = 100,
}
