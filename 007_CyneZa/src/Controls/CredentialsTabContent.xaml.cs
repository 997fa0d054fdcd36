using CyneZa.ViewModels.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CyneZa.Controls;
[XamlFilePath("Controls/CredentialsTabContent.xaml")]
public partial class CredentialsTabContent : ContentView
{
    public CredentialsTabContent()
	{
		InitializeComponent();
	}
}
