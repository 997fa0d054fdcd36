/*
 * Hides an OTP counter inside the OTP's digits. The counter's decimal digits are mixed into the
 * leading OTP digits, each combined with its neighbour, and every sum is kept to one digit.
 */
using System.Linq;

namespace CyneZa.Utils
{
    class HotpCounterConverter
    {
        public static string HideCounter(string otp, uint counter)
        {
            var otpDigits = otp.Select(d => d.ToString()).Select(d => byte.Parse(d)).ToArray();

            //Convert otp counter to array of digits eg: 101100 -> [1,0,1,1,0,0]
            var otpCounter = counter.ToString().Select(d => d.ToString()).Select(d => byte.Parse(d)).ToArray();

            // Worked example with otp "123456" and counter 12. At i=0, k=1 and the digit becomes
            // (1+1+2)%10=4. At i=1, k=2 and the digit becomes (2+2+3)%10=7, giving "473456". The
            // neighbour index k wraps to 0 after the last digit.
            for (int i = 0; i < otpCounter.Length; i++)
            {
                var l = otpDigits.Length;
                var k = SumWithOverflow(l, i, 1);

                otpDigits[i] = Convert.ToByte(SumWithOverflow(10, otpDigits[i], otpCounter[i], otpDigits[k]));
            }

            return string.Concat(otpDigits);
        }

        static int SumWithOverflow(int maxValue, params int[] values)
        {
            return values.Sum() % maxValue;
        }
    }
}
