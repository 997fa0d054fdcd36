// Stands in for the phone behind the MAUI Essentials facades the app calls (Preferences, SecureStorage,
// FileSystem, AppInfo, DeviceInfo, DeviceDisplay, Clipboard, Browser, Launcher, Share, Connectivity,
// HapticFeedback, Vibration): storage is kept in the data folder, what would leave the app is printed.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace PhoneHost;

static class Essentials
{
    /// <summary>Hands each facade its stand-in through the facade's internal SetDefault/SetCurrent.</summary>
    public static void Install(string dataFolder, Assembly app)
    {
        Set(typeof(Preferences), new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        Set(typeof(SecureStorage), new FileSecureStorage(Path.Combine(dataFolder, "securestorage.json")));
        Set(typeof(FileSystem), new FolderFileSystem(dataFolder));
        Set(typeof(AppInfo), new AssemblyAppInfo(app));
        Set(typeof(DeviceInfo), new HostDeviceInfo());
        Set(typeof(DeviceDisplay), new PhoneDisplay());
        Set(typeof(Clipboard), new MemoryClipboard());
        Set(typeof(Browser), new PrintingBrowser());
        Set(typeof(Launcher), new PrintingLauncher());
        Set(typeof(Share), new PrintingShare());
        Set(typeof(Connectivity), new OnlineConnectivity());
        Set(typeof(HapticFeedback), new NoHaptics());
        Set(typeof(Vibration), new NoVibration());
    }

    static void Set(Type facade, object implementation)
    {
        var setter = facade.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? facade.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(facade.FullName, "SetDefault");
        setter.Invoke(null, [implementation]);
    }

    public static void Say(string what) => Console.WriteLine($"  [phone] {what}");
}

/// <summary>Preferences: one JSON file, one object per shared name ("" for the default).</summary>
sealed class FilePreferences(string path) : IPreferences
{
    readonly object _lock = new();
    JsonObject? _all;

    JsonObject Group(string? sharedName)
    {
        _all ??= File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new() : new();
        var name = sharedName ?? "";
        if (_all[name] is not JsonObject group)
            _all[name] = group = new JsonObject();
        return group;
    }

    void Save() => File.WriteAllText(path, _all!.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_lock) return Group(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock) { Group(sharedName).Remove(key); Save(); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock) { Group(sharedName).Clear(); Save(); }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_lock)
        {
            // As on the phone, setting null removes the key.
            if (value is null)
                Group(sharedName).Remove(key);
            else
                Group(sharedName)[key] = JsonSerializer.SerializeToNode(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_lock)
        {
            if (Group(sharedName)[key] is not { } node)
                return defaultValue;
            try { return node.Deserialize<T>() ?? defaultValue; }
            catch (JsonException) { return defaultValue; }
        }
    }
}

/// <summary>SecureStorage: the keychain is a JSON file in the data folder.</summary>
sealed class FileSecureStorage(string path) : ISecureStorage
{
    readonly object _lock = new();

    Dictionary<string, string> Load() => File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new()
        : new();

    void Save(Dictionary<string, string> items) => File.WriteAllText(path, JsonSerializer.Serialize(items));

    public Task<string?> GetAsync(string key)
    {
        lock (_lock) return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (_lock)
        {
            var items = Load();
            items[key] = value ?? throw new ArgumentNullException(nameof(value));
            Save(items);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (_lock)
        {
            var items = Load();
            var removed = items.Remove(key);
            Save(items);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (_lock) Save(new());
    }
}

sealed class FolderFileSystem : IFileSystem
{
    public FolderFileSystem(string dataFolder)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;
    }

    public string CacheDirectory { get; }

    public string AppDataDirectory { get; }

    // The app package is the host's output folder.
    static string PackageFile(string filename) => Path.Combine(AppContext.BaseDirectory, filename);

    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackageFile(filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackageFile(filename)));
}

sealed class AssemblyAppInfo(Assembly app) : IAppInfo
{
    Version AssemblyVersion => app.GetName().Version ?? new Version(1, 0);

    public string PackageName => app.GetName().Name!;

    public string Name => app.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? PackageName;

    public string VersionString => Version.ToString(3);

    public Version Version => new(AssemblyVersion.Major, AssemblyVersion.Minor, Math.Max(AssemblyVersion.Build, 0));

    public string BuildString => Math.Max(AssemblyVersion.Revision, 0).ToString();

    public void ShowSettingsUI() => Essentials.Say("would open the app's page in the phone's settings");

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>The host plays an iPhone, the platform the app is made for; its hardware is this machine.</summary>
sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "PhoneHost";

    public string Manufacturer => "PhoneHost";

    public string Name => Environment.MachineName;

    public string VersionString => Version.ToString();

    public Version Version => Environment.OSVersion.Version;

    public DevicePlatform Platform => DevicePlatform.iOS;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Virtual;
}

sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo { get; } =
        new(1170, 2532, 3, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;
}

sealed class MemoryClipboard : IClipboard
{
    string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public Task SetTextAsync(string? text)
    {
        _text = text;
        Essentials.Say($"clipboard now holds: {text}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;
}

sealed class PrintingBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Essentials.Say($"would open in the browser: {uri}");
        return Task.FromResult(true);
    }
}

sealed class PrintingLauncher : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        Essentials.Say($"would open: {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Essentials.Say($"would open the file: {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

sealed class PrintingShare : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Essentials.Say($"would share: {request.Title} {request.Text} {request.Uri}".TrimEnd());
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareFileRequest request)
    {
        Essentials.Say($"would share the file: {request.File?.FullPath}");
        return Task.CompletedTask;
    }

    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        Essentials.Say($"would share the files: {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])}");
        return Task.CompletedTask;
    }
}

sealed class OnlineConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];

    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
}

sealed class NoHaptics : IHapticFeedback
{
    public bool IsSupported => true;

    public void Perform(HapticFeedbackType type) { }
}

sealed class NoVibration : IVibration
{
    public bool IsSupported => true;

    public void Vibrate() { }

    public void Vibrate(TimeSpan duration) { }

    public void Cancel() { }
}
