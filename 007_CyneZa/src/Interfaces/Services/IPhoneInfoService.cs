/*
 * Reports device identity and OS details one at a time or as a single PhoneInfo, and caches a
 * PhoneInfo under a key chosen by the caller.
 */
using CyneZa.Models;

namespace CyneZa.Interfaces.Services;

public interface IPhoneInfoService
{
    string GetId();

    string GetPhoneName();

    string GetDeviceModel();

    string GetOS();

    string GetOsVersion();

    string GetOsWithVersion();

    PhoneInfo GetFullInfo();

    void CachePhoneInfo(PhoneInfo phoneInfo, string key);

    PhoneInfo GetCachedPhoneInfo(string key);
}
