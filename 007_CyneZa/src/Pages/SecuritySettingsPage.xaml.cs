using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class SecuritySettingsPage : ContentPage
{
    public SecuritySettingsPage(SecuritySettingsViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        Application.Current.Windows[0].Page.SendBackButtonPressed();
    }
}
