using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class OnboardingPage : ContentPage
{
    public OnboardingPage(OnboardingViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
