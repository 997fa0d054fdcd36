using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class UpdateRequiredPage : ContentPage
{
    public UpdateRequiredPage(UpdateRequiredViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
