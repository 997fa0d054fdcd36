using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Valvavan.SDK.Communication.Security
{
    public static class Cryptolib
    {
        private const string libraryName = "Crypto";

        [DllImport(libraryName, EntryPoint = "sc_setRootKey", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibSetRootKey(IntPtr context, ref byte buffer, Int32 length);

        [DllImport(libraryName, EntryPoint = "sc_newContext", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr LibNewContext();

        [DllImport(libraryName, EntryPoint = "sc_deleteContext", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LibDeleteContext(IntPtr context);

        [DllImport(libraryName, EntryPoint = "sc_auth_makeRequest", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibAuthMakeRequest(IntPtr context, ref byte buffer, ref Int32 length);

        [DllImport(libraryName, EntryPoint = "sc_auth_parseResponse", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibAuthParseResponse(IntPtr context, ref byte answer, Int32 length);

        [DllImport(libraryName, EntryPoint = "sc_auth_validate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibAuthValidate(IntPtr context);

        [DllImport(libraryName, EntryPoint = "sc_encrypt", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibEncrypt(IntPtr context, ref byte data, Int32 len);

        [DllImport(libraryName, EntryPoint = "sc_decrypt", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibDecrypt(IntPtr context, ref byte data, Int32 len);

        [DllImport(libraryName, EntryPoint = "sc_mac", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LibMac(IntPtr context, ref byte data, Int32 len, ref byte mac, Int32 maclen);

        [DllImport(libraryName, EntryPoint = "sc_get_counter", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 LibGetCounter(IntPtr context);

        [DllImport(libraryName, EntryPoint = "sc_update_counter", CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt16 LibUpdateCounter(IntPtr context, ushort counter);


        [DllImport(libraryName, EntryPoint = "sc_setCurve", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 LibSetCurve(IntPtr context, int curve);


        [HandleProcessCorruptedStateExceptions]
        public static byte[] Decrypt(IntPtr context, byte[] data, byte[] hmac)
        {
            ValidateContext(context);

            try
            {
                byte[] tmpData = (byte[])data.Clone();

                int maxLen = hmac.Length;
                byte[] actualhmac = new byte[maxLen];

                LibGetCounter(context);
                LibMac(context, ref tmpData[0], tmpData.Length, ref actualhmac[0], maxLen);

                if (!actualhmac.SequenceEqual(hmac))
                    throw new ValvavanException(ValvavanErrorCode.InvalidMessageSignuture);

                int result = LibDecrypt(context, ref tmpData[0], tmpData.Length);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);

                return tmpData;
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static byte[] Encrypt(IntPtr context, byte[] data, ref byte[] mac)
        {
            ValidateContext(context);

            try
            {
                byte[] tmpData = (byte[])data.Clone();

                ushort tmpCounter = LibGetCounter(context);

                int result = LibEncrypt(context, ref tmpData[0], tmpData.Length);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);

                LibMac(context, ref tmpData[0], tmpData.Length, ref mac[0], mac.Length);

                mac[15] = (byte)tmpCounter;
                mac[14] = (byte)(tmpCounter >> 8);
                return tmpData;
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void SyncCounter(IntPtr context)
        {
            ValidateContext(context);

            try
            {
                LibUpdateCounter(context, (ushort)(LibGetCounter(context) + 4096));
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void SetRootKey(IntPtr context, ref byte data, int length)
        {
            ValidateContext(context);

            try
            {
                int result = LibSetRootKey(context, ref data, length);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }


        [HandleProcessCorruptedStateExceptions]
        public static IntPtr NewContext()
        {
            try
            {
                IntPtr result = LibNewContext();
                return result;
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void DeleteContext(IntPtr context)
        {
            ValidateContext(context);

            try
            {
                LibDeleteContext(context);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void VerifyMakeRequest(IntPtr context, ref byte data, ref Int32 lenght)
        {
            ValidateContext(context);

            try
            {
                int result = LibAuthMakeRequest(context, ref data, ref lenght);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void VerifyResponse(IntPtr context, ref byte data, int length)
        {
            ValidateContext(context);

            try
            {
                int result = LibAuthParseResponse(context, ref data, length);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void VerifyContext(IntPtr context)
        {
            ValidateContext(context);

            try
            {
                int result = LibAuthValidate(context);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public static void SetCurve(IntPtr context, int curve)
        {
            ValidateContext(context);

            try
            {
                int result = LibSetCurve(context, curve);
                if (result != 0)
                    ValvavanException.ThrowCryptolibError((byte)result);
            }
            catch (AccessViolationException ex)
            {
                throw new ValvavanException(ex);
            }
        }

        static void ValidateContext(IntPtr context)
        {
            if (context == IntPtr.Zero)
                throw new ArgumentNullException("context cannot be zero.");
        }
    }
}
