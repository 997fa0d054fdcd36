using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using CyneZa.Settings;

namespace CyneZa.Platforms.iOS.Storage;

/// <summary>
/// The persisted settings older builds wrote to UserDefaults - read and removed once by the legacy settings
/// migration.
/// </summary>
/// <remarks>
/// Only the keys named in the current build's own defines are imported; everything else is a stale pick-up
/// and is not read.
/// </remarks>
public sealed class UserDefaultsLegacySettings : ILegacySettingsSource
{
    /// <summary>
    /// A key is imported only if it is listed here or starts with PhoneInfoPrefix.
    /// </summary>
    static readonly string[] CurrentKeys =
    [
        Defines.USER_AUTHENTICATION_TYPE_KEY,
        Defines.SELECTED_CULTURE_KEY,
        Defines.IS_REGISTERED,
        Defines.IS_MIGRATED_TO_DATABASE,
        Defines.IS_TEMPORARY_PIN_MODE,
        Defines.BIOMETRIC_TURNED_OFF_AT_MIGRATION,
        Defines.RECOMMENDED_UPDATE_POSTPONED_UNTIL_UTC,
        Defines.BLE_ONLY_PC_UNLOCK,
        Defines.HOME_TAB,
        Defines.IS_AUTHENTICATION_PENDING,
        Defines.LAST_REPORTED_PROCESS_EXIT_TIME,
        Defines.KEEP_AWAKE_WHILE_LINKED,
        Defines.BLUETOOTH_OS_PROMPT_SHOWN,
    ];

    /// <summary>
    /// Keys older builds wrote for settings the current build no longer defines.
    /// </summary>
    /// <remarks>
    /// They fall outside any import, so they are removed from UserDefaults without being read.
    /// </remarks>
    static readonly string[] FormerKeys =
    [
        Defines.TEST_DATA_KEY,
        Defines.MANAGE_SSO_ACCOUNTS_ENABLED_KEY,
        "SERVER_ADDRESS",
        "SOFTWARE_VAULT_ID",
        "USER_NAME",
        "FirstLoggedIn",
        "StorageUpdateCounter",
        "HESAddress",
        "IS_NEW_SECURITY",
        "IS_SET_4DIGIT_PIN",
        "EnteredWrongPinCounter",
        "IsBiometricAuthentication",
        "IsRegistered",
        "DOMAIN_USER_ID",
        "IS_CLOUD_SERVER",
        "IS_TOKEN_AUTH_SET",
        "Vsc_DOMAIN",
        "Vsc_USER_NAME",
        "DATA_MIGRATION_COMPLETED",
        "IS_DATA_MIGRATED_TO_APP_GROUP",
        "IS_SECURE_STORAGE_MIGRATED",
        "UNTRUSTED_CERTIFIFCATES_AUTHORITY",
    ];

    /// <summary>
    /// This covers any key made of the PHONE_INFO_CACHE value, an underscore, and then any suffix.
    /// </summary>
    static readonly string PhoneInfoPrefix = Defines.PHONE_INFO_CACHE + "_";

    static bool IsCurrent(string key) =>
        Array.Exists(CurrentKeys, k => k == key) || key.StartsWith(PhoneInfoPrefix, StringComparison.Ordinal);

    static string BundleId => NSBundle.MainBundle.BundleIdentifier;

    public IReadOnlyDictionary<string, string> ReadAppSettings()
    {
        // A plist that cannot be read would come back empty and the settings would be reported as
        // remembered nowhere, so the unreadable case is refused instead, before anything reads.
        ThrowIfUnreadable();

        // Keys match only by exact, case-sensitive ordinal comparison.
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, raw) in ReadDomain())
        {
            if (!IsCurrent(key))
                continue;

            var value = ToStoredString(raw);
            // Booleans (type code "c" or "B") become "true" or "false", and other numbers use
            // their string value, so 42 becomes "42". Values of any other type are dropped, and
            // their key is left out of the result.
            if (value != null)
                values[key] = value;
        }

        return values;
    }

    public void RemoveAppSettings()
    {
        var defaults = NSUserDefaults.StandardUserDefaults;
        var changed = false;
        foreach (var (key, _) in ReadDomain())
        {
            // Keys that are neither current nor former stay in UserDefaults untouched.
            if (!IsCurrent(key) && !Array.Exists(FormerKeys, k => k == key))
                continue;

            defaults.RemoveObject(key);
            changed = true;
        }

        // Synchronize runs only when at least one key was removed.
        if (changed)
            defaults.Synchronize();
    }

    /// <summary>Throws the open error when the plist exists but cannot be read.</summary>
    static void ThrowIfUnreadable()
    {
        // Opening the file only probes readability. Any error other than a missing file or folder,
        // such as denied access, propagates to the caller.
        var library = NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User, true)[0];
        var path = System.IO.Path.Combine(library, "Preferences", $"{BundleId}.plist");

        try
        {
            using var _ = File.OpenRead(path);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // No plist at all means the app has never stored a setting, so there is nothing to refuse.
        }
    }

    static IEnumerable<(string Key, NSObject? Value)> ReadDomain()
    {
        var domain = NSUserDefaults.StandardUserDefaults.PersistentDomainForName(BundleId);
        // No persistent domain means no setting was ever saved, so nothing is yielded.
        if (domain is null)
            yield break;

        foreach (var pair in domain)
        {
            yield return (pair.Key.ToString(), pair.Value);
        }
    }

    /// <summary>The persisted representation of a plist value, in the form the app stores by its own rules.</summary>
    /// <remarks>
    /// Values the app never stored are dropped rather than imported.
    /// </remarks>
    static string? ToStoredString(NSObject? value) => value switch
    {
        NSString text => text.ToString(),
        NSNumber number when number.ObjCType is "c" or "B" => number.BoolValue ? "true" : "false",
        NSNumber number => number.StringValue,
        _ => null,
    };
}
