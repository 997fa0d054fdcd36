// Stands in for the iOS IosKeepaliveHost: the app is not suspended here, so no background task is
// begun (as on the phone while the app is active), and the conditions are this machine's.
using Valvavan.BLE.Mobile.Interface;

namespace CyneZa.StandIns
{
    public sealed class KeepaliveHostStandIn : IKeepaliveHost
    {
        /// <summary>
        /// Null, as iOS gives while the app is active; a using statement skips disposal of null.
        /// </summary>
        public IDisposable BeginBackgroundTask(string name) => null;

        public string DescribeConditions()
            => $"stand-in device: {Environment.ProcessorCount} cores, {GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)} MB";
    }
}
