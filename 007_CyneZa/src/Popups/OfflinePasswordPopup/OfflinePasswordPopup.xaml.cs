using CyneZa.Resources;
using Mopups.Pages;

namespace CyneZa.Popups.OfflinePasswordPopup;

/// <summary>
/// Запрос пароля на смартфоне через оффлайн канал
/// </summary>
public partial class OfflinePasswordPopup : PopupPage
{
    public OfflinePasswordPopup(OfflinePasswordViewModel offlinePasswordViewModel)
    {
        InitializeComponent();
        BindingContext = offlinePasswordViewModel;
        // This workaround necessary because coming popups are invisible on all Xiaomi devices
        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }
}
