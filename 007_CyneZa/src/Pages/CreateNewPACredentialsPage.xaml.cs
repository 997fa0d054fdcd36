using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class CreateNewPACredentialsPage : ContentPage
{
    public CreateNewPACredentialsPage(CreateNewPACredentialsViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
