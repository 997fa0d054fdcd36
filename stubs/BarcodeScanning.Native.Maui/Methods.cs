// Stand-in for the BarcodeScanning.Native.Maui package (not served here): the camera permission
// request and the builder hook. Where the platform has no permission system (plain net10.0), the
// stand-in camera needs none and counts as allowed.
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Hosting;

namespace BarcodeScanning
{
    public static class Methods
    {
        public static async Task<bool> AskForRequiredPermissionAsync()
        {
            try
            {
                if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
                    await Permissions.RequestAsync<Permissions.Camera>();

                return await Permissions.CheckStatusAsync<Permissions.Camera>() == PermissionStatus.Granted;
            }
            catch (System.NotImplementedException)
            {
                return true;
            }
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
    }
}
