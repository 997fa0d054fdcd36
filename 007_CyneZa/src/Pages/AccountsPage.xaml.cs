using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class AccountsPage : ContentPage
{
    public AccountsPage(AccountsViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
