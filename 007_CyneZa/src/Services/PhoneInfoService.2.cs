/*
 * Reports device details from MAUI DeviceInfo and VersionTracking, and stores a PhoneInfo snapshot
 * as JSON in Preferences under a key the caller chooses. GetFullInfo combines the model, the
 * platform-and-version string and the running app version. CachePhoneInfo and GetCachedPhoneInfo
 * round-trip that object, so both must be called with the same key.
 */
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Platforms.iOS.Utils;
using CyneZa.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace CyneZa.Services
{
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
            // Joins the platform name and the version with one space, so platform iOS with version
            // 17.2 gives "iOS 17.2".
            return $"{GetOS()} {GetOsVersion()}";
        }
        public string GetId() 
        {
            return DeviceIdProvider.GetDeviceId();
        }
        public PhoneInfo GetFullInfo()
        {
            PhoneInfo phoneInfo = new PhoneInfo()
            {
                Model = GetDeviceModel(),
                OsVersion = GetOsWithVersion(),
                CurrentAppVersion = VersionTracking.CurrentVersion
            };
            return phoneInfo;
        }

        public void CachePhoneInfo(PhoneInfo phoneInfo, string key)
        {
            string json = JsonConvert.SerializeObject(phoneInfo);
            // Overwrites any value already stored under the same key.
            Preferences.Set(key, json);
        }
        public PhoneInfo? GetCachedPhoneInfo(string key)
        {
            string json = Preferences.Get(key, string.Empty);
            // A missing key yields the empty default, so an unset cache returns null without any
            // JSON parsing.
            if (!string.IsNullOrEmpty(json))
            {
                return JsonConvert.DeserializeObject<PhoneInfo>(json);
            }
            
            return null;
        }
    }
}
