/*
 * Builds the page's XAML-defined view and binds it to a SetPinViewModel passed in by the caller.
 */
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using CyneZa.ViewModels.PinViewModels;

namespace CyneZa.Pages.PinPages;

public partial class SetPinPage : ContentPage
{
	public SetPinPage(SetPinViewModel viewModel)
	{
		InitializeComponent();
		// Bindings declared in the page's XAML resolve against this view model.
		BindingContext = viewModel;
	}
}
