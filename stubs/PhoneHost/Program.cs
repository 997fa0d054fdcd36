// Stands in for the phone OS that runs the CyneZa app, which no machine here has. It plays the
// phone's part and no more: the app starts from MauiProgram.CreateMauiApp() as its AppDelegate
// does, its screens are printed as text and the user's taps, typing, scans and links are read from
// standard input. Start: dotnet run --project stubs/PhoneHost -- --data ./phone-data
using Microsoft.Extensions.DependencyInjection;
using PhoneHost;
using Valvavan.BLE.Mobile.Interface;

string data = Path.Combine(Directory.GetCurrentDirectory(), "phone-data");
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--data" && i + 1 < args.Length)
        data = Path.GetFullPath(args[++i]);
    else
    {
        Console.Error.WriteLine("usage: PhoneHost [--data FOLDER]   (FOLDER holds the app's data; default ./phone-data)");
        return 2;
    }
}

// The data folder is the app's sandbox: its files, preferences and keychain live there, and it is
// the working directory, as an app's container is on the phone.
Directory.CreateDirectory(data);
Directory.SetCurrentDirectory(data);
Console.WriteLine($"  [phone] data folder: {data}");

var appAssembly = typeof(CyneZa.MauiProgram).Assembly;
var loop = new MainLoop();
Essentials.Install(data, appAssembly);
// A workstation in Bluetooth range, when the data folder describes one (ble-workstation.json).
Plugin.BLE.StandInWorkstation.Load(Path.Combine(data, "ble-workstation.json"))?.PutInRange();

// What the app's AppDelegate (src/AppDelegate.cs, iOS only) does when the OS calls it.
var appDelegate = new AppDelegate
{
    CreateMauiApp = CyneZa.MauiProgram.CreateMauiApp,
    // Resolving wakes the BLE keepalive host.
    FinishedLaunching = services => services.GetService<IKeepaliveHost>(),
    OpenUrl = url =>
    {
        if (!url.StartsWith("valvavan://authenticator/?") && !url.StartsWith("https://applink.valvavan.com/"))
            return false;
        Internal("CyneZa.Utils.AppLinkingUtil").GetMethod("SetLinking")!.Invoke(null, [url]);
        return true;
    },
    DidEnterBackground = () => Internal("CyneZa.Utils.AppStateContainer").GetProperty("IsOnSleep")!.SetValue(null, true),
};

new Phone(loop, appDelegate).Run();
return 0;

// The AppDelegate is part of the app and reaches its internal classes; the host does so by name.
Type Internal(string name) => appAssembly.GetType(name, throwOnError: true)!;
