/*
 * Page whose constructor receives its view model and makes it the binding context.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages
{
    public partial class BiometricEnablingPage : ContentPage
    {
        public BiometricEnablingPage(BiometricEnablingViewModel viewModel)
        {
            // Set before InitializeComponent, so XAML bindings resolve against the view model when
            // created.
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
