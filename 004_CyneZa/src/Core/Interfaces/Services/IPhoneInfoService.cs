/*
 * Declares access to the device's identity, name, model and OS details, plus caching a PhoneInfo
 * under a caller-chosen key.
 */
using CyneZa.Core.Models;

namespace CyneZa.Core.Interfaces.Services;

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

    PhoneInfo? GetCachedPhoneInfo(string key);
}
