/*
 * Unlocks encryption with a PIN and checks that the resulting key is the right one. It first
 * initializes CryptoHelper. On first use it then stores the device id, encrypted under the master
 * key, in preferences; on later uses it decrypts that value and compares it with the device id.
 * Every failure is logged and turned into a false result.
 */
using Valvavan.SDK.Communication;
using CyneZa.Core.Interfaces.Services;
using CyneZa.Core.Security;
using CyneZa.Core.Utils;
using Microsoft.Extensions.Logging;

namespace CyneZa.Core.Services
{
    public class EncryptionService : IEncryptionService
    {
        private readonly IPhoneInfoService _phoneInfoService;
        private readonly ILogger<EncryptionService> _log;

        public EncryptionService(
            IPhoneInfoService phoneInfoService,
            ILogger<EncryptionService> log)
        {
            _phoneInfoService = phoneInfoService;
            _log = log;
        }

        public async Task<bool> TryInitializeEncryption(byte[] pin)
        {
            try
            {
                await CryptoHelper.Initialize(pin);

                // Whether the check value exists decides between first use and later use.
                if (SharedPreferences.ContainsKey(Defines.TEST_DATA_KEY))
                {
                    CheckTestData();
                }
                else
                {
                    CreateTestData();
                }

                return true;
            }
            catch (ValvavanException ex) when (ex.ErrorCode == ValvavanErrorCode.CryptographyInvalidPassword)
            {
                _log.LogError(ex.Message);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Exception when initializing encryption");
            }

            return false;
        }

        private void CreateTestData()
        {
            var testData = CryptoHelper.Encrypt(_phoneInfoService.GetId());
            SharedPreferences.Set(Defines.TEST_DATA_KEY, testData);
        }

        private void CheckTestData()
        {
            var testData = SharedPreferences.Get(Defines.TEST_DATA_KEY);

            // A missing value throws, so TryInitializeEncryption returns false.
            if (string.IsNullOrEmpty(testData))
            {
                throw new Exception("Encryption initialization was unsuccessful");
            }

            var decryptedTestData = CryptoHelper.Decrypt(testData);

            // A value that decrypts to something other than this device's id, for example under a
            // different key, is treated as a failed initialization.
            if (_phoneInfoService.GetId() != decryptedTestData)
            {
                throw new Exception("Encryption initialization was unsuccessful");
            }
        }
    }
}
