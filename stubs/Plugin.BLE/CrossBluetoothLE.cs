// Stand-in for the Plugin.BLE NuGet package (not served here): CrossBluetoothLE.Current is a plain
// in-memory BLE radio instead of the phone's Bluetooth LE stack. The devices it can see are the ones
// added to BleStandIn (StandInRadio.cs).
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new StandInBluetoothLE();
    }

    internal sealed class StandInBluetoothLE : IBluetoothLE
    {
        public bool IsAvailable => true;

        public bool IsOn => BleStandIn.IsOn;

        public IAdapter Adapter { get; } = new StandInAdapter();
    }
}
