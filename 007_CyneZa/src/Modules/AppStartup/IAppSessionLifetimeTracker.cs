namespace CyneZa.Modules.AppStartup;

public interface IAppSessionLifetimeTracker
{
    Task OnAppGoingToBackgroundAsync();

    Task<bool> IsAuthenticationRequiredAsync();

    void OnAuthenticationSuccessful();

    void ClearSession();
}
