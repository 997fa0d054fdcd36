using System;

namespace Valvavan.SDK.Communication.Utils
{
    public static class ConvertUtils
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC, the device's time format.
        /// </summary>
        public static long ConvertToUnixTime(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime UnixTimeToDateTime(uint unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
        }

        /// <summary>
        /// True when bit number <paramref name="bitNumber"/> (0 is the lowest) is set.
        /// </summary>
        public static bool GetBit(this byte value, int bitNumber)
        {
            return (value & (1 << bitNumber)) != 0;
        }
    }
}
