/*
 * Raises StatusChanged with the new status text only while the current page is a
 * GenericOperationPage, using the helper's type as sender; any other page drops the message.
 */
using System;
using CyneZa.Pages;

namespace CyneZa.Utils;

internal static class OperationStatusMessageHelper
{
    public static event EventHandler<string>? StatusChanged;

    public static void UpdateStatusMessage(string newStatusMessage)
    {
        if (AppWindow.CurrentPage is GenericOperationPage)
        {
            StatusChanged?.Invoke(typeof(OperationStatusMessageHelper), newStatusMessage);
        }
    }
}
