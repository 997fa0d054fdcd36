using System.Linq;

namespace CyneZa.Utils
{
    class HotpCounterConverter
    {
        public static string HideCounter(string otp, uint counter)
        {
            var totp = otp.Select(d => d.ToString()).Select(d => byte.Parse(d)).ToArray();

            //Convert otp counter to array of digits eg: 101100 -> [1,0,1,1,0,0]
            var otpCounter = counter.ToString().Select(d => d.ToString()).Select(d => byte.Parse(d)).ToArray();

            for (int i = 0; i < otpCounter.Length; i++)
            {
                var l = totp.Length;
                var k = SumWithOverflow(l, i, 1);

                totp[i] = Convert.ToByte(SumWithOverflow(10, totp[i], otpCounter[i], totp[k]));
            }

            return string.Concat(totp);
        }

        static int SumWithOverflow(int maxValue, params int[] values)
        {
            return values.Sum() % maxValue;
        }
    }
}
