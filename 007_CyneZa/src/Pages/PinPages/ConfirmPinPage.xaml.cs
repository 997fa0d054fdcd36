/*
 * Sets the supplied view model as the binding context before loading the markup, so the step
 * counter, PIN entry, confirm and back commands all bind to it.
 */
using CyneZa.ViewModels.PinViewModels;
using Microsoft.Maui.Controls;

namespace CyneZa.Pages.PinPages
{
    public partial class ConfirmPinPage : ContentPage
    {
        public ConfirmPinPage(ConfirmPinViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
