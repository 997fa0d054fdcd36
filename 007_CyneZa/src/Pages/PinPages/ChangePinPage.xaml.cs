/*
 * Page that sets its injected view model as binding context before building the XAML and sends
 * hardware back presses to it.
 */
using CommunityToolkit.Maui.Views;
using CyneZa.Localization;
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.Logging;

namespace CyneZa.Pages.PinPages;

public partial class ChangePinPage : ContentPage
{
    public ChangePinPage(ChangePinViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
	}

    protected override bool OnBackButtonPressed()
    {
        var viewModel = BindingContext as ChangePinViewModel;
        viewModel?.OnBackButtonPressed();
        // Returning true marks the press handled, so the platform does not navigate away by
        // itself.
        return true;
    }
}
