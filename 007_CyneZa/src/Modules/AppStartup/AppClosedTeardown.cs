using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;

namespace CyneZa.Modules.AppStartup;

/// <summary>
/// Tears down the parts of a signed-in session that must not outlive the user's control while the
/// OS keeps the process alive.
/// Every step runs in its own failure boundary so one broken part cannot hang the rest.
/// </summary>
public class AppClosedTeardown : IAppClosedTeardown
{
    private readonly IEncryptionService _encryptionService;
    private readonly IAuthenticationService _authenticationService;
    private readonly INavigationService _navigationService;
    private readonly ILogger<AppClosedTeardown> _logger;

    public AppClosedTeardown(
        IEncryptionService encryptionService,
        IAuthenticationService authenticationService,
        INavigationService navigationService,
        ILogger<AppClosedTeardown> logger)
    {
        _encryptionService = encryptionService;
        _authenticationService = authenticationService;
        _navigationService = navigationService;
        _logger = logger;
    }

    public void Run()
    {
        _logger.LogInformation("App closed while the process stays alive, running teardown");

        RunParticipant("drop master key", () => _encryptionService.Deinitialize());
        RunParticipant("clear cached PIN", () => _authenticationService.ClearCachedPin());
        RunParticipant("release abandoned UI", () => _navigationService.ReleaseAbandonedUi());

        _logger.LogInformation("App closed teardown finished");
    }

    private void RunParticipant(string name, Action participant)
    {
        try
        {
            participant();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "App closed teardown step '{Step}' failed", name);
        }
    }
}
