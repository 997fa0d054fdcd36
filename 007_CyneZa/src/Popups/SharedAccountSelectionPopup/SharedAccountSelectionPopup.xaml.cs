/*
 * Code-behind for a Mopups popup page that binds the injected view model, turns off popup
 * animation on devices reporting manufacturer "Xiaomi", and passes its tap gesture to
 * PopUpsManager.CloseAll.
 */
using CyneZa.Modules;
using CyneZa.Resources;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using Mopups.Pages;


namespace CyneZa.Popups.SharedAccountSelectionPopup;
public partial class SharedAccountSelectionPopup : PopupPage
{
    public SharedAccountSelectionPopup(SharedAccountSelectionPopupViewModel viewModel)
    {
        // Set before InitializeComponent so XAML bindings resolve against the view model as they
        // are created.
        BindingContext = viewModel;
        InitializeComponent();

        // Exact, case-sensitive comparison, so other spellings keep animation on.
        if (DeviceInfo.Manufacturer == "Xiaomi")
        {
            IsAnimationEnabled = false;
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        PopUpsManager.CloseAll();
    }
}
