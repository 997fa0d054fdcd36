using System;
using System.Threading.Tasks;
using Valvavan.SDK.Communication;
using CyneZa.Interfaces.Services;
using CyneZa.Security;
using Microsoft.Extensions.Logging;

namespace CyneZa.Services;

public class EncryptionService : IEncryptionService
{
    readonly IPhoneInfoService _phoneInfoService;
    readonly ILogger<EncryptionService> _log;

    public EncryptionService(IPhoneInfoService phoneInfoService, ILogger<EncryptionService> log)
    {
        _phoneInfoService = phoneInfoService;
        _log = log;
    }


    /// <summary>
    /// Returns true if encryption key is already decrypted and imported into memory
    /// </summary>
    public bool IsInitialized => CryptoHelper.IsInitialized;

    /// <summary>
    /// Clear RAM from encryption keys
    /// </summary>
    public void Deinitialize()
    {
        CryptoHelper.Deinitialize();
        _log.LogInformation("Encryption deinitialized, master key dropped from memory");
    }

    /// <summary>
    /// Try to initialize encryption using the provided pin
    /// </summary>
    public async Task<bool> TryInitializeEncryption(byte[] pin)
    {
        try
        {
            await CryptoHelper.Initialize(pin);

            if (Preferences.ContainsKey(Defines.TEST_DATA_KEY))
            {
                // Normal verification
                CheckTestData();
            }
            else
            {
                // Application is launched for the first time or was completely removed from the device earlier
                CreateTestData();
            }

            return true;
        }
        catch (ValvavanException ex) when (ex.ErrorCode == ValvavanErrorCode.InvalidCredentialsProvided)
        {
            CryptoHelper.Deinitialize();
            _log.LogError(ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            CryptoHelper.Deinitialize();
            _log.LogError(ex, "Exception when initializing encryption");
            return false;
        }
    }

    private void CreateTestData()
    {
        var phoneId = _phoneInfoService.GetId();
        var encData = CryptoHelper.Encrypt(phoneId);
        Preferences.Set(Defines.TEST_DATA_KEY, encData);
    }

    private void CheckTestData()
    {
        var encData = Preferences.Get(Defines.TEST_DATA_KEY, string.Empty);
        var decData = CryptoHelper.Decrypt(encData);
        var locData = _phoneInfoService.GetId();

        if (locData != decData)
        {
            throw new Exception("Encryption initialization was unsuccessful");
        }
    }
}
