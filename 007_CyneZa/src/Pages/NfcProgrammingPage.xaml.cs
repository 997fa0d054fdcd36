/*
 * Builds the NFC programming page with the injected view model as its binding context.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class NfcProgrammingPage : ContentPage
{
    public NfcProgrammingPage(NfcProgrammingViewModel viewModel)
    {
        // Set first so the XAML's bindings already have the view model when they are created.
        BindingContext = viewModel;
        InitializeComponent();
    }
}
