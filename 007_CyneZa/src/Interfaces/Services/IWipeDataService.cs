namespace CyneZa.Interfaces.Services;

public interface IWipeDataService
{
    /// <summary>
    /// Wipes all app data. This operation is irreversible.
    /// </summary>
    Task WipeAllData();
}
