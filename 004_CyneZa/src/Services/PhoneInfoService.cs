using CyneZa.Core.Interfaces.Services;
using CyneZa.Core.Models;
#if IOS
using CyneZa.Core.Platforms.iOS.Utils;
#endif
using CyneZa.Core.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace CyneZa.Services
{
    public class PhoneInfoService : IPhoneInfoService
    {
        public string GetPhoneName()
        {
            return DeviceInfo.Name;
        }

        public string GetDeviceModel()
        {
            var model = DeviceInfo.Model;
            return DeviceModelProvider.GetModel(model);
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
            return $"{GetOS()} {GetOsVersion()}";
        }

        public string GetId()
        {
            return DeviceIdProvider.GetDeviceId();
        }

        public PhoneInfo GetFullInfo()
        {
            return new PhoneInfo
            {
                Model = GetDeviceModel(),
                OsVersion = GetOsWithVersion(),
                CurrentAppVersion = VersionTracking.CurrentVersion,
            };
        }

        public void CachePhoneInfo(PhoneInfo phoneInfo, string key)
        {
            var phoneInfoString = JsonSerializer.Serialize(phoneInfo);
            Preferences.Set(key, phoneInfoString);
        }

        public PhoneInfo? GetCachedPhoneInfo(string key)
        {
            var cachedString = Preferences.Get(key, string.Empty);

            if (!string.IsNullOrEmpty(cachedString))
            {
                return JsonSerializer.Deserialize<PhoneInfo>(cachedString);
            }

            return null;
        }
    }
}
