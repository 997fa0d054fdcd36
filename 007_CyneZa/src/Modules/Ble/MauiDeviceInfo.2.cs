using Valvavan.BLE.Mobile.Interface;
using Plugin.BLE.Abstractions.Contracts;
using Microsoft.Maui.Devices;
#if IOS
using CoreBluetooth;
#endif

namespace CyneZa.Modules.Ble
{
    public class MauiDeviceInfo : IBleDeviceInfo
    {
        public string GetDeviceAddress(IDevice device)
        {
#if IOS
            if (device.NativeDevice is CBPeripheral peripheral)
                return peripheral.Identifier?.ToString() ?? "Unknown";
#endif
            return "Unknown";
        }

        public string GetDeviceAddressType(IDevice device)
        {
#if IOS
            if (device.NativeDevice != null)
                return "Unknown (iOS)";
#endif
            return "Unknown";
        }

        public bool IsAndroid() => DeviceInfo.Platform == DevicePlatform.Android;
    }
}
