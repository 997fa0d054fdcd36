/*
 * Gives static access to a single IAppSettings store, and every helper forwards to it. The store
 * must be assigned before first use, or any call throws InvalidOperationException.
 */
using CyneZa.Settings;
using System.Collections.Generic;

namespace CyneZa;

public static class AppSettings
{
    private static IAppSettings _store;

    public static IAppSettings Store
    {
        get => _store ?? throw new System.InvalidOperationException("The settings store is not set up yet");
        set => _store = value;
    }

    public static T Get<T>(string key, T defaultValue) => Store.Get(key, defaultValue);

    public static void Set<T>(string key, T value) => Store.Set(key, value);

    public static bool ContainsKey(string key) => Store.ContainsKey(key);

    public static void Remove(string key) => Store.Remove(key);

    public static void Clear() => Store.Clear();
}
