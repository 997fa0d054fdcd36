using Mopups.Pages;

namespace CyneZa.Popups.ToastsViews;

public partial class InfoToast : PopupPage
{
    public InfoToast(string text)
    {
        InitializeComponent();
        label.Text = text;
        frameContainer.Margin = new Thickness(24, 0, 24, 54);

        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }
}
