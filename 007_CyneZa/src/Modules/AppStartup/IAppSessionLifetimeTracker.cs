namespace CyneZa.Modules.AppStartup;

public interface IAppSessionLifetimeTracker
{
    Task OnAppGoingToBackgroundAsync();

    Task<bool> IsAuthenticationRequiredAsync();

    void OnAuthenticationSuccessful();

    /// <summary>Records that the next entry must ask for authentication.</summary>
    void DemandAuthentication(string reason);

    void ClearSession();
}
