/*
 * Computes the current time-based one-time code with OtpNet's Totp from a Base32 secret, period in
 * seconds, hash mode and digit count.
 */
using CyneZa.Interfaces.Services;
using OtpNet;

namespace CyneZa.Services
{
  public class OtpCodeProviderService : IOtpCodeProviderService
  {
    public string GetOtpCode(string secret, int period, OtpHashMode hashAlgorithm, byte digits)
    {
      var totp = new Totp(Base32Encoding.ToBytes(secret), period, hashAlgorithm, digits);

      string otpCode = totp.ComputeTotp();

      return otpCode;
    }
  }
}
