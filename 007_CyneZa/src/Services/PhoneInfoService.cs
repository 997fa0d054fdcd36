using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
#if IOS
using CyneZa.Platforms.iOS.Utils;
#else
using DeviceModelProvider = CyneZa.Core.Utils.DeviceModelProvider;
#endif

namespace CyneZa.Services
{
    /// <summary>
    /// Reports this device's model, OS and app version, and stores a snapshot of them as JSON in
    /// app settings.
    /// </summary>
    public class PhoneInfoService : IPhoneInfoService
    {
        public string GetPhoneName()
        {
            return DeviceModelProvider.GetModel(DeviceInfo.Model);
        }

        public string GetDeviceModel()
        {
            return DeviceModelProvider.GetModel(DeviceInfo.Model);
        }

        public string GetOsVersion()
        {
            return DeviceInfo.VersionString;
        }

        public string GetOS()
        {
            return DeviceInfo.Platform.ToString();
        }

        public string GetOsWithVersion()
        {
            // Platform name first, then one space, then the version string.
            return GetOS() + " " + GetOsVersion();
        }

        public string GetId()
        {
            return DeviceIdProvider.GetDeviceId();
        }

        /// <summary>
        /// Fills only model, OS-with-version and app version; the device id is not part of the
        /// snapshot.
        /// </summary>
        public PhoneInfo GetFullInfo()
        {
            var phoneInfo = new PhoneInfo
            {
                Model = GetDeviceModel(),
                OsVersion = GetOsWithVersion(),
                CurrentAppVersion = VersionTracking.CurrentVersion
            };
            return phoneInfo;
        }

        public void CachePhoneInfo(PhoneInfo phoneInfo, string key)
        {
            // Stored as JSON text under the caller's key, so the same key must be used to read it
            // back.
            string value = JsonConvert.SerializeObject(phoneInfo);
            AppSettings.Set(key, value);
        }

        public PhoneInfo GetCachedPhoneInfo(string key)
        {
            string value = AppSettings.Get(key, string.Empty);

            // A key never written, or holding empty text, yields null instead of a deserialization
            // error.
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<PhoneInfo>(value);
            }
            else
            {
                return default;
            }
        }
    }
}
