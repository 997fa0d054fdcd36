/*
 * Returns the vendor-scoped iOS device identifier as a string.
 */
using UIKit;

namespace CyneZa.Core.Utils
{
    public class DeviceIdProvider
    {
        public static string GetDeviceId()
        {
            return UIDevice.CurrentDevice.IdentifierForVendor!.ToString();
        }
    }
}
