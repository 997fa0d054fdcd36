using System.Threading.Tasks;

namespace CyneZa.Services
{
    /// <summary>
    /// Payload for passing information into the Bluetooth permission primer page.
    /// The page sets <see cref="Completion"/> to <c>true</c> if the user wants to
    /// proceed with the BLE request, or <c>false</c> to abort it (e.g. on Cancel).
    /// </summary>
    public sealed class BluetoothPermissionPrimerArgs
    {
        public TaskCompletionSource<bool> Completion { get; } =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
