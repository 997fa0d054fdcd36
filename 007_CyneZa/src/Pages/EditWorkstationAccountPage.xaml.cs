using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class EditWorkstationAccountPage : ContentPage
{
    public EditWorkstationAccountPage(EditWorkstationAccountViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
