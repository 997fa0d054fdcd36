/*
 * Shows an edit page that takes its view model from the constructor and sets it as the binding
 * context before loading the XAML.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages
{
    public partial class EditOtpEntryPage : ContentPage
    {
        public EditOtpEntryPage(EditOtpEntryViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
