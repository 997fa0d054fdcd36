/*
 * Opens an App Store page through MAUI's Launcher using an itms-apps URI.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Utils
{
    public static class AppStoreHelper
    {
        public static async Task OpenAppStoreAsync()
        {
            Uri appStoreUri = new Uri("itms-apps://itunes.apple.com/app/idAPP_STORE_ID");
            await Launcher.OpenAsync(appStoreUri);
        }
    }
}
