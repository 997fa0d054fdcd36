using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class SSOAccountSelectionPage : ContentPage
{
    public SSOAccountSelectionPage(SSOAccountSelectionViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
