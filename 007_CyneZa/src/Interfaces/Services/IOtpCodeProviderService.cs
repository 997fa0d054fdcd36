using OtpNet;

namespace CyneZa.Interfaces.Services;

public interface IOtpCodeProviderService
{
    /// <summary>
    /// Calculates the OTP code based on the provided parameters.
    /// </summary>
    /// <param name="secret">The secret.</param>
    /// <param name="period">The period in seconds.</param>
    /// <param name="hashAlgorithm">The hash algorithm.</param>
    /// <param name="digits">The number of digits.</param>
    string GetOtpCode(string secret, int period, OtpHashMode hashAlgorithm, byte digits);
}
