/*
 * Platform-specific lookups of a plugin device's address and address type, and an Android check.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace Valvavan.BLE.Mobile.Interface;

public interface IBleDeviceInfo
{
    public string GetDeviceAddress(IDevice device);
    public string GetDeviceAddressType(IDevice device);
    public bool IsAndroid();
}
