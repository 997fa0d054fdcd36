/*
 * Page code-behind that receives its view model through the constructor and binds to it.
 */
namespace CyneZa.Pages;

public partial class BiometricEnablingPage : ContentPage
{
    public BiometricEnablingPage(ViewModels.BiometricEnablingViewModel viewModel)
    {
        // Set before InitializeComponent so the bindings already have their source when the XAML
        // elements are created.
        BindingContext = viewModel;

        InitializeComponent();
    }
}
