/*
 * Code-behind for the home page, bound to the injected HomeViewModel.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages
{
    public partial class HomePage : ContentPage
    {
        public HomePage(HomeViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }
    }
}
