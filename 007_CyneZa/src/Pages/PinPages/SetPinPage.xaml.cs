/*
 * Creates the PIN setup page and binds its XAML to the supplied view model.
 */
using CyneZa.ViewModels.PinViewModels;

namespace CyneZa.Pages.PinPages;

public partial class SetPinPage : ContentPage
{
    public SetPinPage(SetPinViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
    }
}
