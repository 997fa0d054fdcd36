#if IOS
using UIKit;
#endif

namespace CyneZa.Utils
{
    /// <summary>
    /// Returns the vendor-scoped identifier, shared by apps from the same vendor on this device.
    /// </summary>
    public class DeviceIdProvider
    {
        public static string GetDeviceId()
        {
#if IOS
            return UIDevice.CurrentDevice.IdentifierForVendor.ToString();
#else
            return CyneZa.Core.Utils.DeviceIdProvider.GetDeviceId();
#endif
        }
    }
}
