/*
 * A MAUI content view whose constructor loads its layout from the paired XAML file.
 */
#nullable enable

namespace CyneZa.Controls
{
	public partial class ErrorControl : global::Microsoft.Maui.Controls.ContentView
	{
		public ErrorControl()
		{
			InitializeComponent();
		}
	}
}
