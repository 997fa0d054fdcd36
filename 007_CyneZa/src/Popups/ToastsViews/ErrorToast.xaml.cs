using Mopups.Pages;
using Mopups.Services;

namespace CyneZa.Popups.ToastsViews;

public partial class ErrorToast : PopupPage
{
    public ErrorToast(string title, string description, bool canBeClosed)
    {
        InitializeComponent();
        // The popups manager finds repeats of a toast by its title.
        Title = title;
        titleLabel.Text = title;
        descriptionLabel.Text = description;
        descriptionLabel.IsVisible = !string.IsNullOrEmpty(description);
        closeButton.IsVisible = canBeClosed;

        if (DeviceInfo.Manufacturer == "Xiaomi")
            IsAnimationEnabled = false;
    }

    async void CloseButton_Clicked(object sender, EventArgs e)
    {
        if (MopupService.Instance.PopupStack.Contains(this))
            await MopupService.Instance.RemovePageAsync(this);
    }
}
