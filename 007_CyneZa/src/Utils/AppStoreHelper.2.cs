using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace CyneZa.Utils
{
    public static class AppStoreHelper
    {
        /// <summary>
        /// Function to open AppStore within the app
        /// </summary>
        public static async Task OpenAppStoreAsync()
        {
            var uri = new Uri("itms-apps://itunes.apple.com/app/id1510948639");
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(uri);
        }
    }
}
