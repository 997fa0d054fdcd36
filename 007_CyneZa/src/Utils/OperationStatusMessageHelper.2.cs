/*
 * Forwards a status message to StatusChanged subscribers only while the current page is a
 * GenericOperationPage. Otherwise the message is dropped.
 */
using CyneZa.Pages;

namespace CyneZa.Utils;

internal static class OperationStatusMessageHelper
{
    public static event EventHandler<string>? StatusChanged;

    public static void UpdateStatusMessage(string? newStatusMessage)
    {
        if (AppWindow.CurrentPage is GenericOperationPage)
        {
            StatusChanged?.Invoke(typeof(OperationStatusMessageHelper), newStatusMessage);
        }
    }
}
