/*
 * Code-behind for a XAML content view that only loads its markup.
 */
using CyneZa.ViewModels.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CyneZa.Controls;
public partial class CredentialsTabContent : ContentView
{
    public CredentialsTabContent()
	{
		// Builds the elements declared in the paired XAML file.
		InitializeComponent();
	}
}
