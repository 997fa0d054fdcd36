/*
 * Page code that takes the edit view model and makes it the binding source for the XAML layout.
 */
using Microsoft.Maui.Controls;
using CyneZa.Controls;
using CyneZa.Localization;
using CyneZa.ViewModels;

namespace CyneZa.Pages
{
    public partial class EditOtpEntryPage : ContentPage
    {
        public EditOtpEntryPage(EditOtpEntryViewModel viewModel)
        {
            // Set before InitializeComponent so the XAML bindings find the view model while the
            // page is being built.
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
