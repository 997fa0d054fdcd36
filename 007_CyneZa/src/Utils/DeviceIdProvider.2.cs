namespace CyneZa.Utils
{
    public class DeviceIdProvider
    {
        /// <summary>
        /// Returns the vendor identifier of the device
        /// </summary>
        public static string GetDeviceId()
        {
            return UIKit.UIDevice.CurrentDevice.IdentifierForVendor.ToString();
        }
    }
}
