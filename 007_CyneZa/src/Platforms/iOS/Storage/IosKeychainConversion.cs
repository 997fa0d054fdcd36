using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreFoundation;
using Foundation;
using Microsoft.Extensions.Logging;
using ObjCRuntime;
using Security;

namespace CyneZa.Platforms.iOS.Storage;

/// <summary>
/// Moves the keychain entries the app created without an explicit accessibility class to the device-bound
/// classes.
/// </summary>
/// <remarks>
/// Those entries - every secure-storage item and the authenticator's own RSA keys - are reclassified in place
/// by SecItemUpdate; a failed attempt is logged and retried at the next start.
/// </remarks>
public static class IosKeychainConversion
{
    /// <summary>
    /// The constants from the Security framework, resolved at run time from the framework image.
    /// </summary>
    sealed class KeychainKeys
    {
        public required NSString Class { get; init; }
        public required NSString ClassGenericPassword { get; init; }
        public required NSString ClassKey { get; init; }
        public required NSString Service { get; init; }
        public required NSString KeyType { get; init; }
        public required NSString KeyTypeRsa { get; init; }
        public required NSString Accessible { get; init; }
        public required NSString AccessibleAfterFirstUnlockThisDeviceOnly { get; init; }
        public required NSString AccessibleWhenUnlockedThisDeviceOnly { get; init; }

        /// <summary>
        /// Every constant must resolve, so a missing one throws before any keychain item is
        /// touched.
        /// </summary>
        public static KeychainKeys Load()
        {
            const string path = "/System/Library/Frameworks/Security.framework/Security";
            var handle = Dlfcn.dlopen(path, 0);

            NSString Get(string name) =>
                Dlfcn.GetStringConstant(handle, name) ?? throw new InvalidOperationException($"Security constant {name} not found");

            try
            {
                return new KeychainKeys
                {
                    Class = Get("kSecClass"),
                    ClassGenericPassword = Get("kSecClassGenericPassword"),
                    ClassKey = Get("kSecClassKey"),
                    Service = Get("kSecAttrService"),
                    KeyType = Get("kSecAttrKeyType"),
                    KeyTypeRsa = Get("kSecAttrKeyTypeRSA"),
                    Accessible = Get("kSecAttrAccessible"),
                    AccessibleAfterFirstUnlockThisDeviceOnly = Get("kSecAttrAccessibleAfterFirstUnlockThisDeviceOnly"),
                    AccessibleWhenUnlockedThisDeviceOnly = Get("kSecAttrAccessibleWhenUnlockedThisDeviceOnly"),
                };
            }
            finally
            {
                // The handle is closed whether or not a lookup threw.
                Dlfcn.dlclose(handle);
            }
        }
    }

    [DllImport("/System/Library/Frameworks/Security.framework/Security", EntryPoint = "SecItemUpdate")]
    static extern SecStatusCode SecItemUpdate(IntPtr query, IntPtr attributesToUpdate);

    public static void Run(ILogger logger)
    {
        var keys = KeychainKeys.Load();

        // Each secure-storage item keeps its own service, so the services are listed first and converted one at
        // a time; the masterkey is left as it is.
        foreach (var service in GenericPasswordServices(logger))
        {
            // This is an exact ordinal match, and items of this service keep their current
            // accessibility class.
            if (service == "com.valvavan.masterkey")
                continue;

            Update(logger, $"secure-storage items of {service}",
                Query(keys.Class, keys.ClassGenericPassword, keys.Service, new NSString(service)),
                keys.AccessibleAfterFirstUnlockThisDeviceOnly, keys);
        }

        // RSA keys get the when-unlocked class. After conversion they cannot be used while the
        // device is locked, unlike the secure-storage items.
        Update(logger, "RSA keys",
            Query(keys.Class, keys.ClassKey, keys.KeyType, keys.KeyTypeRsa),
            keys.AccessibleWhenUnlockedThisDeviceOnly, keys);
    }

    /// <summary>The services under which the app's generic-password items are keyed.</summary>
    static IEnumerable<string> GenericPasswordServices(ILogger logger)
    {
        // At most 1000 records are listed, so a service that appears only beyond them is not
        // converted in this run. Skip leaves out items that require authentication instead of
        // prompting.
        var records = SecKeyChain.QueryAsRecord(
            new SecRecord(SecKind.GenericPassword) { AuthenticationUI = SecAuthenticationUI.Skip },
            1000, out var status);

        // Having no generic-password items at all is normal and is not logged.
        if (status == SecStatusCode.ItemNotFound)
            return [];
        if (status != SecStatusCode.Success || records == null)
        {
            logger.LogWarning("Keychain conversion: listing the secure-storage items failed: {Status}, retried at the next start", status);
            return [];
        }

        // Items without a service are never converted. Duplicates collapse, so each service is
        // updated once.
        return records.Select(r => r.Service).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray();
    }

    /// <summary>
    /// This matches every item of the class that has the attribute value, for example all generic
    /// passwords of one service.
    /// </summary>
    static NSDictionary Query(NSString classKey, NSString classValue, NSString attributeKey, NSString attributeValue) =>
        NSDictionary.FromObjectsAndKeys(new NSObject[] { classValue, attributeValue }, new NSObject[] { classKey, attributeKey });

    static void Update(ILogger logger, string what, NSDictionary query, NSString accessible, KeychainKeys keys)
    {
        using var change = NSDictionary.FromObjectAndKey(accessible, keys.Accessible);
        var status = SecItemUpdate(query.Handle, change.Handle);
        // This method releases the query, so each caller passes a fresh dictionary.
        query.Dispose();

        // ItemNotFound means nothing was left to convert, and it counts as done.
        if (status is SecStatusCode.Success or SecStatusCode.ItemNotFound)
            logger.LogInformation("Keychain conversion of the {What} to a device-bound class: {Status}", what, status);
        else
            logger.LogWarning("Keychain conversion of the {What} failed: {Status}, retried at the next start", what, status);
    }
}
