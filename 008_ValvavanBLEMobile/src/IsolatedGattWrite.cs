/*
 * Turns a characteristic and its write channel into a reusable delegate that writes a byte array
 * and completes with the status reported for that characteristic. Each call subscribes its own
 * written and interrupted handlers through the channel and keeps the returned subscriptions in
 * locals of that call. When the write ends it disposes only those, so concurrent or later writes
 * keep their handlers.
 */
using Valvavan.BLE.Mobile.Interface;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Utils;
using System;
using System.Threading.Tasks;

namespace Valvavan.BLE.Mobile
{
    /// <summary>
    /// Builds a characteristic write subscription whose cleanup detaches only that write.
    /// </summary>
    public static class IsolatedGattWrite
    {
        public static Func<byte[], Task<int>> Create(
            IGattWriteChannel channel,
            IDevice device,
            ICharacteristic characteristic)
        {
            // Resolved once when the delegate is built, so a later change to the characteristic's
            // write type does not affect it.
            var withResponse = IsWithResponse(characteristic);

            return data =>
            {
                IDisposable written = null;
                IDisposable interrupted = null;

                return TaskBuilder.FromEvent<int, Action<Guid, int>, Action>(
                    () => channel.Write(data, withResponse),
                    (complete, _) => (id, status) =>
                    {
                        // Write completions for other characteristics on the same channel are
                        // ignored.
                        if (id == characteristic.Id)
                            complete(status);
                    },
                    handler => written = channel.OnWritten(handler),
                    _ => written?.Dispose(),
                    reject => () => reject(new Exception(
                        $"Device '{device.Id}' disconnected while writing characteristic with {characteristic.Id}.")),
                    handler => interrupted = channel.OnInterrupted(handler),
                    _ => interrupted?.Dispose(),
                    default,
                    throwInterruptedException: true);
            };
        }

        /// <summary>
        /// Resolves whether a write to the characteristic expects a response.
        /// </summary>
        public static bool IsWithResponse(ICharacteristic characteristic) =>
            characteristic.WriteType switch
            {
                CharacteristicWriteType.WithResponse => true,
                CharacteristicWriteType.WithoutResponse => false,
                _ => characteristic.Properties.HasFlag(CharacteristicPropertyType.Write)
            };
    }
}
