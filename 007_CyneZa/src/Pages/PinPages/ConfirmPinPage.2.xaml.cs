/*
 * Page code-behind that binds its XAML to an injected view model.
 */
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Maui.Controls;

namespace CyneZa.Pages.PinPages;
public partial class ConfirmPinPage : ContentPage
{
    public ConfirmPinPage(ConfirmPinViewModel viewModel)
    {
        // Set before loading XAML so bindings resolve against the view model.
        BindingContext = viewModel;
        InitializeComponent();
    }
}
