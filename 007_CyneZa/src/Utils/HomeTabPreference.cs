/*
 * Stores the home tab under one preference key as its enum name and reads it back, returning
 * Workstations when nothing valid is stored.
 */
using Microsoft.Maui.Storage;

namespace CyneZa.Utils;

public static class HomeTabPreference
{
    // Default tab if none saved yet
    public const TabPages Default = TabPages.Workstations;

    public static TabPages Get()
    {
        var raw = Preferences.Get(Defines.HOME_TAB, string.Empty);
        // TryParse also accepts numeric text such as "99", so IsDefined rejects values that match
        // no named tab.
        if (!Enum.TryParse<TabPages>(raw, out var tab) || !Enum.IsDefined(tab))
            return Default;
        return tab;
    }

    public static void Set(TabPages tab)
    {
        Preferences.Set(Defines.HOME_TAB, tab.ToString());
    }
}
