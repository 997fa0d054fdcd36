using Microsoft.Maui.Storage;

namespace CyneZa.Core.Utils
{
    /// <summary>
    /// net10.0 counterpart of DeviceIdProvider.iOS.cs. Like the vendor identifier, the id is made
    /// once for this installation and then kept (in Preferences), so it stays the same between runs.
    /// </summary>
    public class DeviceIdProvider
    {
        private const string DEVICE_ID_KEY = "device_id";

        public static string GetDeviceId()
        {
            var deviceId = Preferences.Get(DEVICE_ID_KEY, string.Empty);
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString().ToUpperInvariant();
                Preferences.Set(DEVICE_ID_KEY, deviceId);
            }

            return deviceId;
        }
    }
}
