using Valvavan.SDK.Communication.BLE;
using Valvavan.SDK.Communication.Device.Exchange;
using Valvavan.SDK.Communication.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Valvavan.SDK.Communication.Security
{
    internal sealed class EncryptionContext
    {
        static readonly ConcurrentDictionary<string, IntPtr> s_contexts =
            new ConcurrentDictionary<string, IntPtr>();

        readonly string _channelId;
        readonly byte _channelNo;
        readonly string _connectionId;
        readonly IDeviceCommands _deviceCommands;
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        IntPtr _context = IntPtr.Zero;
        public bool IsVerified => _context != IntPtr.Zero;

        public EncryptionContext(byte channelNo, string connectionId, IDeviceCommands deviceCommands)
        {
            _channelId = BleUtils.ConnectionIdToChannelId(connectionId, channelNo);
            _channelNo = channelNo;
            _connectionId = connectionId;
            _deviceCommands = deviceCommands;
        }

        /// <summary>
        /// Check that encryption context exist and have correct root key.
        /// If not - create new context.
        /// </summary>
        internal async Task Verify()
        {
            await _lock.WaitAsync();
            try
            {
                s_contexts.TryGetValue(_channelId, out _context);

                if (_context == IntPtr.Zero)
                {
                    await _deviceCommands.ResetEncryption(_channelNo);

                    byte[] curveBytes = (await _deviceCommands.GetCurveFormat()).ReplyResult;
                    ushort curveBytesCasted = BitConverter.ToUInt16(curveBytes, 0);
                    ushort curve = curveBytesCasted;
                    if (curveBytesCasted == 12289)
                    {
                        curve = 1;
                    }
                    if (curveBytesCasted == 12290)
                    {
                        curve = 2;
                    }

                    _context = await Create(_channelNo, curve);
                    s_contexts.TryAdd(_channelId, _context);
                    await VerifyContext(_context);
                }
                else
                {
                    Cryptolib.SyncCounter(_context);
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task<IntPtr> Create(byte verifyChannelNo, int curve)
        {
            var context = IntPtr.Zero;
            try
            {
                context = Cryptolib.NewContext();

                Cryptolib.SetCurve(context, curve);

                byte[] request = new byte[256];
                int requestLength = request.Length;

                Cryptolib.VerifyMakeRequest(context, ref request[0], ref requestLength);

                var verifyA = new byte[65];
                Array.Copy(request, verifyA, verifyA.Length);
                var verifyB = new byte[8];
                Array.Copy(request, verifyA.Length, verifyB, 0, verifyB.Length);

                DeviceCommandReplyResult response = await _deviceCommands.VerifyEncryption(verifyA, verifyB, verifyChannelNo);

                Cryptolib.VerifyResponse(context, ref response.ReplyResult[0], response.ReplyResult.Length);

                return context;
            }
            catch (Exception)
            {
                if (context != IntPtr.Zero)
                    Cryptolib.DeleteContext(context);
                
                throw;
            }
        }

        private async Task VerifyContext(IntPtr context)
        {
            DeviceCommandReplyResult rootKey = await _deviceCommands.GetRootKey();
            Cryptolib.SetRootKey(context, ref rootKey.ReplyResult[0], rootKey.ReplyResult.Length);
            Cryptolib.VerifyContext(context);
        }

        internal async Task Delete()
        {
            await _lock.WaitAsync();
            try
            {
                if (_channelNo == 1)
                {
                    for (byte i = 1; i <= 7; i++)
                    {
                        string channelId = BleUtils.ConnectionIdToChannelId(_connectionId, i);
                        if (s_contexts.TryRemove(channelId, out IntPtr context))
                            Cryptolib.DeleteContext(context);
                    }

                }
                else
                {
                    if (s_contexts.TryRemove(_channelId, out IntPtr context))
                        Cryptolib.DeleteContext(context);
                }

                _context = IntPtr.Zero;
            }
            finally
            {
                _lock.Release();
            }
        }

        internal byte[] Encrypt(byte[] data)
        {
            if (data.Length % 16 > 0)
            {
                Array.Resize(ref data, data.Length + (16 - data.Length % 16));
            }

            byte[] mac = new byte[16]; // signature

            if (IsVerified)
            {
                data = Cryptolib.Encrypt(_context, data, ref mac);
            }

            // add signature
            Array.Resize(ref data, data.Length + mac.Length);
            Array.Copy(mac, 0, data, data.Length - mac.Length, mac.Length);

            return data;
        }

        internal byte[] Decrypt(byte[] buf)
        {
            if (buf.Length > 16)
            {
                byte[] mac = new byte[16]; // signature
                Array.Copy(buf, buf.Length - mac.Length, mac, 0, mac.Length);
                Array.Resize(ref buf, buf.Length - mac.Length);

                if (IsVerified)
                    return Cryptolib.Decrypt(_context, buf, mac);
                else
                    return buf;
            }
            else
                return buf;
        }
        internal async Task Close()
        {
            await _lock.WaitAsync();
            _context = IntPtr.Zero;
            _lock.Release();
        }
    }
}
