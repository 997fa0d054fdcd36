using UIKit;

namespace CyneZa.Utils
{
    /// <summary>
    /// Returns the vendor-scoped identifier, shared by apps from the same vendor on this device.
    /// </summary>
    public class DeviceIdProvider
    {
        public static string GetDeviceId()
        {
            return UIDevice.CurrentDevice.IdentifierForVendor.ToString();
        }
    }
}
