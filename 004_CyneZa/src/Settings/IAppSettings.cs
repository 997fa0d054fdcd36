/*
 * Declares a typed key-value settings store; TryOpen returns a success flag and an out error.
 */
namespace CyneZa.Settings;

/// <summary>The app's key-value settings.</summary>
public interface IAppSettings
{
    bool TryOpen(out Exception? error);

    T Get<T>(string key, T defaultValue);

    void Set<T>(string key, T value);

    bool ContainsKey(string key);

    void Remove(string key);

    void Clear();
}
