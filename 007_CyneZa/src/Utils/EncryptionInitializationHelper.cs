using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using System.Text;

namespace CyneZa.Utils;

/// <summary>
/// Helper class to ensure encryption is initialized when needed.
/// Handles the case where user stays logged in but app was restarted/updated.
/// </summary>
public class EncryptionInitializationHelper
{
    private readonly IAuthenticationService _authenticationService;
    private readonly IEncryptionService _encryptionService;
    private readonly IToastsManager _toastsManager;
    private readonly ILogger<EncryptionInitializationHelper> _logger;

    public EncryptionInitializationHelper(
        IAuthenticationService authenticationService,
        IEncryptionService encryptionService,
        ILogger<EncryptionInitializationHelper> logger,
        IToastsManager toastsManager)
    {
        _authenticationService = authenticationService;
        _encryptionService = encryptionService;
        _logger = logger;
        _toastsManager = toastsManager;
    }

    /// <summary>
    /// Property to check if encryption was initialized
    /// </summary>
    public bool IsEncryptionInitialized => _encryptionService.IsInitialized;

    /// <summary>
    /// Try to initialize encryption silently without showing UI
    /// Used when app restarts and user is still logged in
    /// </summary>
    /// <returns>True if encryption is initialized successfully, false if user needs to log in</returns>
    public async Task<bool> TryInitializeEncryptionSilentlyAsync()
    {
        try
        {
            _logger.LogDebug("Attempting to initialize encryption silently");

            // Try to get saved PIN from secure storage
            var pin = await _authenticationService.GetPinAsync();
            if (string.IsNullOrEmpty(pin))
            {
                _logger.LogWarning("PIN not found in secure storage");
                return false; // Need to show login screen
            }

            var pinBytes = Encoding.UTF8.GetBytes(pin);

            // Initialize encryption with saved PIN
            var encryptionInitialized = await _encryptionService.TryInitializeEncryption(pinBytes);
            if (encryptionInitialized)
            {
                _authenticationService.CachePin(pinBytes);
                _logger.LogInformation("Encryption initialized successfully");
                return true;
            }
            else
            {
                _logger.LogWarning("Failed to initialize encryption");
                _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.FailedEncryptionInitialization"]);
                return false; // Need to show login screen
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception occurred while initializing encryption silently");
            _toastsManager.ShowErrorToast(LocalizedResources.Instance["Toast.Error.FailedEncryptionInitialization"]);
            return false; // Need to show login screen
        }
    }

    /// <summary>
    /// Initialize encryption with a temporary random 6-letter alphabet PIN
    /// This is used for first-time registration where user hasn't set their PIN yet
    /// The PIN will be replaced when user sets their desired PIN later
    /// </summary>
    /// <returns>True if encryption is initialized successfully</returns>
    public async Task<bool> TryInitializeEncryptionWithTemporaryPinAsync()
    {
        try
        {
            // Check if encryption was already initialized
            var encryptedPassword = await SecureStorage.GetAsync(Defines.ENCRYPTED_PASSWORD_KEY);
            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                _logger.LogInformation("Encryption already initialized, skipping temporary PIN initialization");
                return true; // Already initialized
            }

            _logger.LogInformation("Initializing encryption with temporary random PIN for first registration");

            // Generate a random 6-letter alphabet temporary PIN
            var temporaryPin = PinGeneratorHelper.GenerateSecureRandomPin(6);
            var randomPinBytes = Encoding.UTF8.GetBytes(temporaryPin);

            // Initialize encryption with temporary PIN
            var encryptionInitialized = await _encryptionService.TryInitializeEncryption(randomPinBytes);
            if (encryptionInitialized)
            {
                // Save temporary random PIN to secure storage
                // This PIN will be replaced when user sets their own desired PIN after registration
                await _authenticationService.SavePin(randomPinBytes);

                // Mark that this is a temporary PIN
                Preferences.Set(Defines.IS_TEMPORARY_PIN_MODE, true);

                _logger.LogInformation("Encryption initialized with temporary PIN. User will set their PIN after registration.");
                return true;
            }
            else
            {
                _logger.LogError("Failed to initialize encryption with temporary PIN");
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while initializing encryption with temporary PIN");
            return false;
        }
    }
}
