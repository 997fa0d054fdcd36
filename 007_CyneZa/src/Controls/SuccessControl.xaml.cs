/*
 * MAUI content view whose constructor only loads its XAML-declared layout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CyneZa.Controls;

public partial class SuccessControl : ContentView
{
	public SuccessControl()
	{
		InitializeComponent();
	}
}
