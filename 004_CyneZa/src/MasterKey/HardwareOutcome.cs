/*
 * Names the outcomes a HardwareResult carries: IsSuccess holds only for Success, and Fail accepts
 * any other value.
 */
namespace CyneZa.MasterKey;

public enum HardwareOutcome
{
    Success,
    NoStorage,
    PromptDismissed,
    AuthenticationFailed,
    LockedOut,
    ConfirmationRequired,
    StorageNotInitialized,
    KeyNotInstalled,
    KeyInvalidated,
    ProtectionUnavailable,
}
