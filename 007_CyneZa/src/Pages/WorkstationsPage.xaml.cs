using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class WorkstationsPage : ContentPage
{
    readonly WorkstationsViewModel _viewModel;

    public WorkstationsPage(WorkstationsViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
        InitializeComponent();
    }

    // The two buttons switch between the workstation accounts and the credentials.
    private void WorkstationsTab_Clicked(object sender, EventArgs e) => _viewModel.Index = 0;

    private void CredentialsTab_Clicked(object sender, EventArgs e) => _viewModel.Index = 1;
}
