/*
 * Shows a page whose XAML bindings resolve against the injected view model, which is assigned
 * before the XAML loads.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class BluetoothPermissionPrimerPage : ContentPage
{
	public BluetoothPermissionPrimerPage(BluetoothPermissionPrimerViewModel viewModel)
	{
		BindingContext = viewModel;
		InitializeComponent();
	}
}
