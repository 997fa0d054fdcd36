/*
 * MAUI page that receives its view model through the constructor and binds to it.
 */
using CyneZa.ViewModels;
using Microsoft.Maui.Controls;

namespace CyneZa.Pages;

public partial class SignInCompletedPage : ContentPage
{
    public SignInCompletedPage(SignInCompletedViewModel viewModel)
    {
        // The context is set before the XAML loads, so bindings find the view model.
        BindingContext = viewModel;
        InitializeComponent();
    }
}
