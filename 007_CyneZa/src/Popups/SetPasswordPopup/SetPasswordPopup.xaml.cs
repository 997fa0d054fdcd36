using Mopups.Pages;

namespace CyneZa.Popups.SetPasswordPopup;

/// <summary>Asks for the password of a password-based workstation account that has none stored.</summary>
public partial class SetPasswordPopup : PopupPage
{
    public SetPasswordPopup(SetPasswordPopupViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();

        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }
}
