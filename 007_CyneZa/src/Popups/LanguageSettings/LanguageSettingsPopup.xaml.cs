/*
 * Shows a popup bound to the given view model, turns animation off on Xiaomi devices, and calls
 * PopUpsManager.CloseAll when tapped.
 */
using CyneZa.Modules;
using CyneZa.Resources;
using Microsoft.Maui.Devices;
using Mopups.Pages;

namespace CyneZa.Popups.LanguageSettings;

public partial class LanguageSettingsPopup : PopupPage
{
	public LanguageSettingsPopup(LanguageSettingsViewModel viewModel)
	{
		// Set before InitializeComponent, so XAML bindings resolve against the view model as they
		// load.
		BindingContext = viewModel;
		InitializeComponent();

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
