using System.IO;
using System.Text.Json; 

namespace CyneZa.Settings;

/// <summary>
/// App settings held in one JSON object in a file, values as text. Each operation is
/// serialized, and every write replaces the file whole. The first time the file turns out to
/// be absent, the legacy store's values are imported and written. After the settings are
/// opened, the legacy store is removed, and a failure to remove it fails nothing.
/// </summary>
public sealed partial class FileAppSettings : IAppSettings
{
    private readonly string _path;
    private readonly ILegacySettingsSource _legacy;
    private readonly Action<string>? _prepareDirectory;
    private Dictionary<string, string>? _values;
    private readonly object _gate = new();

    /// <param name="prepareDirectory">
    /// Applied to the file's directory before each write, once the directory exists.
    /// </param>
    public FileAppSettings(string path, ILegacySettingsSource legacy, Action<string>? prepareDirectory = null)
    {
        _path = path;
        _legacy = legacy;
        _prepareDirectory = prepareDirectory;
    }

    /// <summary>
    /// Failure from removing the legacy store after the settings were opened, kept rather
    /// than raised.
    /// </summary>
    public Exception? LegacyRemovalError { get; private set; }

    /// <summary>Opens the settings, reporting a failure to read them instead of throwing it.</summary>
    public bool TryOpen(out Exception? error)
    {
        lock (_gate)
        {
            try { Open(); error = null; return true; }
            catch (SettingsUnreadableException ex) { error = ex.InnerException ?? ex; return false; }
        }
    }

    public T Get<T>(string key, T defaultValue)
    {
        lock (_gate)
            return Open().TryGetValue(key, out var stored) ? Parse(stored, defaultValue) : defaultValue;
    }

    public void Set<T>(string key, T value)
    {
        lock (_gate)
        {
            var values = Open();
            var stored = Format(value);
            // Nothing is written when the key is already absent for a null formatted value, or
            // already holds the same text, so a repeated Set leaves the file untouched.
            if (stored is null ? !values.ContainsKey(key)
                               : values.TryGetValue(key, out var current) && current == stored)
                return;
            // The copy is written first and only then cached. If Write throws, _values keeps the
            // old dictionary, so memory never runs ahead of the file.
            var next = new Dictionary<string, string>(values, StringComparer.Ordinal);
            if (stored is null) next.Remove(key);
            else next[key] = stored;
            Write(next);
            _values = next;
        }
    }
    
    public bool ContainsKey(string key)
    {
        lock (_gate)
            return Open().ContainsKey(key);
    }

    /// <summary>
    /// Set removes the key whenever the formatted value is null.
    /// </summary>
    public void Remove(string key) => Set<string>(key, null!);

    public void Clear()
    {
        lock (_gate)
        {
            // Opened first so the legacy import and removal still happen. An unreadable file then
            // throws here rather than being overwritten with an empty object.
            Open();
            var next = new Dictionary<string, string>(StringComparer.Ordinal);
            Write(next);
            _values = next;
        }
    }

    /// <summary>
    /// The settings, read once they have been opened successfully. Where there is no file yet,
    /// the legacy store's values are imported and written to the file, and any failure in
    /// doing so fails the read. The legacy store is removed afterwards, and a failure while
    /// removing it fails nothing.
    /// </summary>
    private Dictionary<string, string> Open()
    {
        // Cached only after a successful open, so a failed open is tried again on the next call.
        if (_values is { } opened) return opened;

        var values = Read();
        // Null means only that the file or its directory is absent. Every other read failure has
        // already thrown.
        if (values is null)
        {
            try
            {
                values = new Dictionary<string, string>(StringComparer.Ordinal);
                // A null legacy source imports nothing. The file is still written, even empty, so
                // later opens find it and never import again.
                foreach (var (key, value) in _legacy?.ReadAppSettings() ?? new Dictionary<string, string>())
                    values[key] = value;
                Write(values);
            }
            catch (Exception ex) { throw new SettingsUnreadableException(ex); }
        }
        // Runs on every first open, not only after an import, so a removal that failed once is
        // tried again at the next start.
        try { _legacy?.RemoveAppSettings(); LegacyRemovalError = null; }
        catch (Exception ex) { LegacyRemovalError = ex; }
        _values = values;
        return values;
    }

    private Dictionary<string, string>? Read()
    {
        string json;
        try { json = File.ReadAllText(_path); }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException) { return null; }
        catch (Exception ex) { throw new SettingsUnreadableException(ex); }

        try
        {
            // A file holding JSON null counts as unreadable rather than empty. The copy gives the
            // lookups the ordinal comparer.
            return JsonSerializer.Deserialize<Dictionary<string, string>>(json) is { } values
                ? new Dictionary<string, string>(values, StringComparer.Ordinal)
                : throw new JsonException("The settings file holds null");
        }
        catch (JsonException ex) { throw new SettingsUnreadableException(ex); }
    }

    /// <summary>
    /// The whole object, swapped in as a single file: a complete temporary beside the
    /// destination, flushed to disk, then moved over it, so the file holds either the old
    /// content or the new content, never a partial file.
    /// </summary>
    private void Write(Dictionary<string, string> values)
    {
        var directory = Path.GetDirectoryName(_path)!;
        Directory.CreateDirectory(directory);
        // Runs before the temporary file is created in the directory.
        _prepareDirectory?.Invoke(directory);

        // A fixed name: a temporary left by an interrupted write is truncated by FileMode.Create
        // on the next write.
        var temporary = _path + ".tmp";
        using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            JsonSerializer.Serialize(stream, values);
            // Flushed before the move, so the name _path never points at data still unwritten.
            stream.Flush(flushToDisk: true);
        }
        File.Move(temporary, _path, overwrite: true);
    }

    private static T Parse<T>(string stored, T defaultValue)
    {
        // Nullable<T> is parsed as its underlying type.
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        object? parsed =
            type == typeof(string) ? stored :
            type == typeof(bool) ? stored switch { "true" or "1" => true, "false" or "0" => false, _ => null } :
            type == typeof(int) ? (int.TryParse(stored, System.Globalization.NumberStyles.Integer, culture, out var intValue) ? intValue : null) :
            type == typeof(long) ? (long.TryParse(stored, System.Globalization.NumberStyles.Integer, culture, out var longValue) ? longValue : null) :
            type == typeof(double) ? (double.TryParse(stored, System.Globalization.NumberStyles.Float, culture, out var doubleValue) ? doubleValue : null) :
            throw new NotSupportedException($"Settings of type {typeof(T).Name} are not supported");
        // Stored text that does not parse gives defaultValue rather than an exception.
        return parsed is { } result ? (T)result : defaultValue;
    }
}

/// <summary>
/// The settings store exists but cannot be read; the read fails and holds nothing. Where the
/// store is absent the settings are taken from the legacy store instead.
/// </summary>
public sealed class SettingsUnreadableException : IOException
{
    /// <summary>
    /// An IOException, so callers catching I/O failures catch this too.
    /// </summary>
    public SettingsUnreadableException(Exception inner) : base("The settings store exists but cannot be read", inner) { }
}
