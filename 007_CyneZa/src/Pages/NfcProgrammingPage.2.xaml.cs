/*
 * MAUI page whose XAML binds to the view model passed in.
 */
using CyneZa.ViewModels;
using Microsoft.Maui.Controls;

namespace CyneZa.Pages;

public partial class NfcProgrammingPage : ContentPage
{
    public NfcProgrammingPage(NfcProgrammingViewModel viewModel)
    {
        // Set before the XAML loads, so bindings see the view model when created.
        BindingContext = viewModel;
        InitializeComponent();
    }
}
