// Stands in for the iOS Bluetooth permission (CBManager.authorization and the dialog iOS shows the first time
// the app asks): as on the phone the answer is kept per app, here in bluetooth-permission.txt beside the app's
// data folder, and until the dialog was answered the status is Unknown (not determined). The dialog is
// answered "Allow"; write Denied into the file to play a user who refused.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace CyneZa.StandIns
{
    public static class BluetoothPermissionStandIn
    {
        private static string StatusPath => Path.Combine(Path.GetDirectoryName(FileSystem.AppDataDirectory)!, "bluetooth-permission.txt");

        public static Task<PermissionStatus> CheckStatusAsync() =>
            Task.FromResult(File.Exists(StatusPath) && Enum.TryParse<PermissionStatus>(File.ReadAllText(StatusPath).Trim(), out var status)
                ? status
                : PermissionStatus.Unknown);

        public static async Task<PermissionStatus> RequestAsync()
        {
            var status = await CheckStatusAsync();
            if (status != PermissionStatus.Unknown)
                return status;

            Console.WriteLine("  [phone] iOS asks: \"Allow the app to use Bluetooth?\" -- Allow");
            File.WriteAllText(StatusPath, nameof(PermissionStatus.Granted));
            return PermissionStatus.Granted;
        }
    }
}
