/*
 * Holds a process-wide sleep flag; only a change of value raises IsOnSleepChanged, with
 * Application.Current as sender.
 */
using System;
using Microsoft.Maui.Controls;

namespace CyneZa.Utils;

internal static class AppStateContainer
{
    static bool _isOnSleep;

    public static event EventHandler<bool>? IsOnSleepChanged;

    public static bool IsOnSleep
    {
        get => _isOnSleep;

        set
        {
            if (_isOnSleep != value)
            {
                _isOnSleep = value;
                IsOnSleepChanged?.Invoke(Application.Current, _isOnSleep);
            }
        }
    }
}
