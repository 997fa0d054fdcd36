using Valvavan.SDK.Communication;
using CyneZa.Exceptions;
using CyneZa.Localization;
using CyneZa.Modules.Ble;

namespace CyneZa.Utils;

/// <summary>
/// Helper class to convert exceptions to user-friendly error messages
/// </summary>
internal static class ErrorMessageHelper
{
    /// <summary>
    /// Converts HesException to a user-friendly error message based on the exception error code
    /// </summary>
    public static string GetMessageFromHesException(HesException ex)
    {
        string message = ex.ErrorCode switch
        {
            // If there is no license, then the creator of the vault does not have a license. Contact your vault administrator
            ValvavanErrorCode.LicenseNotSet
                => LocalizedResources.Instance["ServerException.NoLicense"],

            // If there is no connection with workstation(mstsc), after requesting an offline code through a tray
            // message will display that "There is no connection with Windows computer. You need to establish RDP connection to use one-time Windows password."
            ValvavanErrorCode.HesPcUnlockDisconnected
                => LocalizedResources.Instance["ServerException.NoConnectionWithWorkstation"],

            _ => ex.Message
        };

        return message;
    }

    /// <summary>
    /// Converts ServerActionException to a user-friendly error message based on the error code
    /// </summary>
    public static string GetMessageFromServerActionException(ServerActionException ex, bool isSignUp = false, bool isCreateAcc = false)
    {
        string message = ex.ErrorCode switch
        {
            "mobile_attestation_failed"
                => LocalizedResources.Instance["ServerException.AttestationFailed"],

            "credentials_invalid"
                => isSignUp
                    ? LocalizedResources.Instance["ServerException.CredentialsInvalid.SignUp"]
                    : isCreateAcc
                        ? LocalizedResources.Instance["ServerException.CredentialsInvalid.CreateAcc"]
                        : LocalizedResources.Instance["ServerException.CredentialsInvalid.SignIn"],

            "request_invalid"
                => LocalizedResources.Instance["ServerException.RequestInvalid"],

            "license_limit_exceeded"
                => LocalizedResources.Instance["ServerException.LicenseLimitExceeded"],

            "mobile_not_found"
                => LocalizedResources.Instance["ServerException.MobileNotFound"],

            "request_forbidden"
                => LocalizedResources.Instance["ServerException.RequestForbidden"],

            _ => LocalizedResources.Instance["Exception.Server"]
        };

        return message;
    }

    public static string GetMessageFromBleActionException(BleWorkstationUnlockException ex)
    {
        string msgBase = ex.ErrorCode switch
        {
            BleCommandErrorCodes.NotReady
                => LocalizedResources.Instance["Exception.PcUnlock.NotReady"],
            BleCommandErrorCodes.PCUnlockFailure
                => LocalizedResources.Instance["Exception.PcUnlock.PCFailure"],
            BleCommandErrorCodes.UpdateOfflineCodeFailure
                => LocalizedResources.Instance["Exception.PcUnlock.OfflineCodeFailure"],
            BleCommandErrorCodes.NoResponse
                => LocalizedResources.Instance["Exception.PcUnlock.NoResponse"],
            _
                => string.Format(LocalizedResources.Instance["Exception.PcUnlock"], ((int)ex.ErrorCode).ToString("X2")),
        };

        return msgBase;
    }
}
