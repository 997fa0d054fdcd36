/*
 * Page whose XAML bindings resolve against a view model passed to its constructor.
 */
using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class SSOAccountLinkingToWorkstationPage : ContentPage
{
    public SSOAccountLinkingToWorkstationPage(SSOAccountLinkingToWorkstationViewModel viewModel)
	{
        InitializeComponent();
        BindingContext = viewModel;
	}
}
