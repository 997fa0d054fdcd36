using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class GenericOperationPage : ContentPage
{
    public GenericOperationPage(GenericOperationViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
