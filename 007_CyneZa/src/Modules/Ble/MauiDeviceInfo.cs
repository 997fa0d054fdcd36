#if IOS
using CoreBluetooth;
#endif
using Valvavan.BLE.Mobile.Interface;
using Microsoft.Maui.Devices;
using Plugin.BLE.Abstractions.Contracts;

namespace CyneZa.Modules.Ble
{
    public class MauiDeviceInfo : IBleDeviceInfo
    {
        public string GetDeviceAddress(IDevice device)
        {
#if IOS
            if (device.NativeDevice != null)
            {
                // On iOS, we get CBPeripheral instead of regular address.
                var peripheral = device.NativeDevice as CBPeripheral;
                // Identifier is the UUID that iOS assigns to the peripheral, not its hardware
                // address. A native device that is not a CBPeripheral also gives "Unknown".
                return peripheral?.Identifier.ToString() ?? "Unknown";
            }
#endif
            return "Unknown";
        }

        public string GetDeviceAddressType(IDevice device)
        {
            // On iOS, we have no such information.
            if (device.NativeDevice != null)
                return "Unknown (iOS)";

            return "Unknown";
        }

        public bool IsAndroid()
        {
            return DeviceInfo.Platform == DevicePlatform.Android;
        }

        /// <summary>
        /// This always returns null rather than a write delegate.
        /// </summary>
        public Func<byte[], Task<int>> CreateIsolatedWrite(IDevice device, ICharacteristic characteristic) => null;
    }
}
