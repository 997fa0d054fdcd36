/*
 * Supplies platform-specific facts about an IDevice, namely its address and address type as
 * strings and an Android check, and builds per-characteristic write delegates.
 */
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile.Interface
{ 
    public interface IBleDeviceInfo
    {
        string GetDeviceAddress(IDevice device);
        string GetDeviceAddressType(IDevice device);
        bool IsAndroid();

        Func<byte[], Task<int>> CreateIsolatedWrite(IDevice device, ICharacteristic characteristic);
    }

}
