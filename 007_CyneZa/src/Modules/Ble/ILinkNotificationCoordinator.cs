namespace CyneZa.Modules.Ble
{
    /// <summary>
    /// Coordinates the attention-screen notification for active BLE links.
    /// </summary>
    public interface ILinkNotificationCoordinator
    {
        Task RefreshAsync();
    }
}
