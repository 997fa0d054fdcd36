#if IOS
using Foundation;
#endif
using Valvavan.BLE.Common.Exceptions;
using Valvavan.SDK.Communication;
using CyneZa.Exceptions;
using CyneZa.Extensions;
using CyneZa.Localization;
using CyneZa.Models;
using Microsoft.Maui.Networking;
using System.Net;
using System.Net.Sockets;

namespace CyneZa.Utils;

internal static class ErrorsHandler
{
    public static async Task<OperationResult> HandleBluetoothOperationErrors(Func<Task<OperationResult>> operation, Action<Exception>? onError)
    {
        try
        {
            var result = await operation();
            return result;
        }
        catch (WriteCharacteristicException e)
        {
            onError?.Invoke(e);
            // BLE characteristic write failed. Check Bluetooth permissions or restart Bluetooth manually.
            return new OperationResult(false, LocalizedResources.Instance["Exception.WriteCharacteristic"], 5000, "", e, null);
        }
        catch (BleInitializeException e)
        {
            onError?.Invoke(e);
            // Bluetooth initialization error. Restart Bluetooth manually and launch the app again.
            return new OperationResult(false, LocalizedResources.Instance["Exception.BleInitialize"], 5000, "", e, null);
        }
        catch (BleWorkstationUnlockException e)
        {
            onError?.Invoke(e);
            // Unable to unlock the computer. Please try again.
            var messageBase = ErrorMessageHelper.GetMessageFromBleActionException(e);

            return new OperationResult(false, messageBase, 5000, "", e, null);
        }
        // Must intersect with DeviceNotFound exception, because some errors in sdk throw inner exception with type DeviceConnectionException.
        catch (DeviceConnectionException e)
        {
            onError?.Invoke(e);
            // Connection with the Valvavan Key lost. Turn your key on and try again. If connection is interrupted again, restart Bluetooth and launch the app.
            return new OperationResult(false, LocalizedResources.Instance["Exception.DeviceConnection"], 5000, "", e, null);
        }
        catch (DeviceNotFoundException e)
        {
            onError?.Invoke(e);
            // Device not found. Turn your key on and try again. If the connection is interrupted again, restart Bluetooth and launch the app.
            return new OperationResult(false, LocalizedResources.Instance["Exception.DeviceNotFound"], 5000, "", e, null);
        }
        catch (BluetoothPermissionException e)
        {
            onError?.Invoke(e);
            // Bluetooth permission is denied. Grant Bluetooth permissions for the app and restart it.
            return new OperationResult(false, LocalizedResources.Instance["Exception.BluetoothPermissionDenied"], 5000, "", e, null);
        }
        catch (BluetoothNotAvailableException e)
        {
            onError?.Invoke(e);
            // Bluetooth is not available on your mobile device.
            return new OperationResult(false, LocalizedResources.Instance["Exception.BluetoothNotAvailable"], 5000, "", e, null);
        }
        catch (BluetoothNotEnabledException e)
        {
            onError?.Invoke(e);
            // Bluetooth is not turned on. Turn it on and restart the app.
            return new OperationResult(false, LocalizedResources.Instance["Exception.BluetoothNotEnabled"], 5000, "", e, null);
        }
        catch (TimeoutException e)
        {
            onError?.Invoke(e);
            // Device didn't respond. Turn the key off and on again and try again.
            return new OperationResult(false, LocalizedResources.Instance["Exception.Timeout"], 5000, "", e, null);
        }
        catch (Exception e)
        {
            onError?.Invoke(e);
            var message = e.GetExceptionMessage();
            return new OperationResult(false, LocalizedResources.Instance["Exception.Generic"], 5000, message, e, null);
        }
    }

    public static async Task<OperationResult> HandleCloudServerOperationErrors(
        Func<Task<OperationResult>> operation,
        Action<Exception>? onError,
        Func<ServerActionException, Task>? onServerActionException = null)
    {
        try
        {
            var result = await operation();
            return result;
        }
        catch (ServerActionException e)
        {
            onError?.Invoke(e);
            string message = ErrorMessageHelper.GetMessageFromServerActionException(e);

            var resultError = new OperationResult(false, message, 5000, "", e, null);

            if (e.ErrorCode == ErrorCodes.SignInFailedClientAttestationNotPassed)
            {
                resultError.IsReInstallRequired = true;
            }
            else if (e.ErrorCode == ErrorCodes.SignInFailedClientNotFound)
            {
                resultError.IsRegisterRequired = true;
            }

            if (onServerActionException != null)
                await onServerActionException(e);

            return resultError;
        }
        catch (HttpRequestException ex) when (IsNoNetwork(ex))
        {
            onError?.Invoke(ex);
            // No internet connection. Please check your mobile data/WIFI settings and try again.
            return new OperationResult(false, LocalizedResources.Instance["Exception.Network.NoInternet"], 5000, "", ex, null);
        }
        catch (HttpRequestException ex) when (IsServerUnavailable(ex))
        {
            onError?.Invoke(ex);
            return new OperationResult(false, LocalizedResources.Instance["Exception.Server.NoConnection"], 5000, "", ex, null);
        }
        catch (Exception e)
        {
            onError?.Invoke(e);
            var message = e.GetExceptionMessage();
            return new OperationResult(false, LocalizedResources.Instance["Exception.Generic"], 5000, message, e, null);
        }
    }

    public static async Task<OperationResult> HandleHesServerOperationErrors(Func<Task<OperationResult>> operation, Action<Exception>? onError)
    {
        try
        {
            var result = await operation();
            return result;
        }
#if IOS
        catch (NSErrorException ex)
        {
            onError?.Invoke(ex);
            var message = string.Empty;
            var messageDescription = string.Empty;

            switch (ex.Code)
            {
                case 100:
                    message = LocalizedResources.Instance["Exception.NFC.TagLost"];
                    messageDescription = LocalizedResources.Instance["Exception.NFC.TagLost.Description"];
                    break;
                case 104:
                    message = LocalizedResources.Instance["Exception.TagNotConnected"];
                    // No need to set messageDescription, cause iOS will show a system error message
                    break;
                default:
                    message = LocalizedResources.Instance["Exception.NFCError"];
                    messageDescription = string.Format(LocalizedResources.Instance["Exception.NFCError.Description"], ex.Code.ToString());
                    break;
            }
            return new OperationResult(false, message, 5000, messageDescription, ex, null);
        }
#endif
        catch (NotSupportedException ex)
        {
            onError?.Invoke(ex);

            return new OperationResult(false, LocalizedResources.Instance["Exception.NFCNotSupported"], 5000,
                LocalizedResources.Instance["Exception.NFCNotSupported.Description"], ex, null);
        }
        catch (OperationCanceledException ex)
        {
            onError?.Invoke(ex);

            return new OperationResult(false, LocalizedResources.Instance["Exception.Operation.Canceled"], 5000, "", ex, null);
        }
        catch (LocalizationException ex)
        {
            onError?.Invoke(ex);
            return new OperationResult(false, ex.Message, 5000, "", ex, null);
        }
        catch (Exception e)
        {
            onError?.Invoke(e);
            var message = e.GetExceptionMessage();
            return new OperationResult(false, LocalizedResources.Instance["Exception.Generic"], 5000, message, e, null);
        }
    }

    public static async Task<OperationResult> HandleNFCOperationErrors(Func<Task<OperationResult>> operation, Action<Exception>? onError)
    {
        try
        {
            var result = await operation();
            return result;
        }
#if IOS
        catch (NSErrorException ex)
        {
            onError?.Invoke(ex);
            var message = string.Empty;
            var messageDescription = string.Empty;

            switch (ex.Code)
            {
                case 100:
                    message = LocalizedResources.Instance["Exception.NFC.TagLost"];
                    messageDescription = LocalizedResources.Instance["Exception.NFC.TagLost.Description"];
                    break;
                case 104:
                    message = LocalizedResources.Instance["Exception.TagNotConnected"];
                    // No need to set messageDescription, cause iOS will show a system error message
                    break;
                default:
                    message = LocalizedResources.Instance["Exception.NFCError"];
                    messageDescription = string.Format(LocalizedResources.Instance["Exception.NFCError.Description"], ex.Code.ToString());
                    break;
            }
            return new OperationResult(false, message, 5000, messageDescription, ex, null);
        }
#endif
        catch (NotSupportedException ex)
        {
            onError?.Invoke(ex);

            return new OperationResult(false, LocalizedResources.Instance["Exception.NFCNotSupported"], 5000,
                LocalizedResources.Instance["Exception.NFCNotSupported.Description"], ex, null);
        }
        catch (OperationCanceledException ex)
        {
            onError?.Invoke(ex);

            return new OperationResult(false, LocalizedResources.Instance["Exception.Operation.Canceled"], 5000, "", ex, null);
        }
        catch (LocalizationException ex)
        {
            onError?.Invoke(ex);
            return new OperationResult(false, ex.Message, 5000, "", ex, null);
        }
        catch (Exception e)
        {
            onError?.Invoke(e);
            var message = e.GetExceptionMessage();
            return new OperationResult(false, LocalizedResources.Instance["Exception.Generic"], 5000, message, e, null);
        }
    }

    private static bool IsNoNetwork(HttpRequestException ex)
    {
        // No internet connection. Please check your mobile data/WIFI settings and try again.
        return Connectivity.Current.NetworkAccess != NetworkAccess.Internet;
    }

    private static bool IsServerUnavailable(HttpRequestException ex)
    {
        // There is no connection to the server. Please check if the entered server address is valid and that the server is online. Try again later.

        for (Exception? inner = ex.InnerException; inner is not null; inner = inner.InnerException)
        {
            // Android/other platforms with BCL sockets
            if (inner is SocketException se)
            {
                if (se.SocketErrorCode == SocketError.ConnectionRefused ||
                    se.SocketErrorCode == SocketError.TimedOut)
                    return true;
            }

#if IOS
            // iOS NSURLError / -1005..-1003 etc.
            if (inner is NSErrorException ne &&
                ne.Error.Domain == (string)NSError.NSUrlErrorDomain)
            {
                var code = (NSUrlError)(int)ne.Error.Code;

                switch (code)
                {
                    case NSUrlError.NetworkConnectionLost: // -1005
                    case NSUrlError.CannotConnectToHost: // -1004
                    case NSUrlError.CannotFindHost: // -1003
                    case NSUrlError.TimedOut: // -1001
                        return true;
                }
            }
#endif
        }

        return false;
    }
}
