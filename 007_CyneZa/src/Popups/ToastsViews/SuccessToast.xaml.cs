/*
 * Shows a popup with the given message, inset from the screen edges, and applies a two-color
 * gradient from app resources once the label has a height.
 */
using Mopups.Pages;

namespace CyneZa.Popups.ToastsViews;

public partial class SuccessToast : PopupPage
{
    public SuccessToast(string text)
	{
		InitializeComponent();
        label.Text = text;
        label.PropertyChanged += Label_PropertyChanged;
        frameContainer.Margin = new Thickness(24, 0, 24, 54);

        // Only an exact "Xiaomi" manufacturer string disables the popup animation.
        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }

    private void Label_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Height")
        {
            var label = sender as Label;
            // Waiting for a positive height attaches the gradient only after the label has a real
            // size.
            if (label is not null && label.Height > 0)
            {
                // A missing key leaves that color null.
                Application.Current.Resources.TryGetValue("ConfirmGradientColor1", out object requestColor1);
                Application.Current.Resources.TryGetValue("ConfirmGradientColor2", out object requestColor2);
                this.label.Behaviors.Add(new Behaviors.GradientTextBehavior()
                {
                    TextColor1 = requestColor1 as Microsoft.Maui.Graphics.Color,
                    TextColor2 = requestColor2 as Microsoft.Maui.Graphics.Color
                });
            }
        }
    }
}
