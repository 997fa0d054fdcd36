/*
 * Carries a completion source for a yes-or-no result; its continuations run asynchronously rather
 * than on the completing thread.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace CyneZa.Services;

public sealed class BluetoothPermissionPrimerArgs
{
    public TaskCompletionSource<bool> Completion { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
}
