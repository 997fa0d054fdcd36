using CyneZa.Utils;
using Mopups.Pages;
using Mopups.Services;

namespace CyneZa.Popups;

/// <summary>
/// Explains the registration QR code before the scanner starts; the scanner starts once it is
/// closed (its Disappearing).
/// </summary>
public partial class RegistrationInfoPopup : PopupPage
{
    public RegistrationInfoPopup()
    {
        InitializeComponent();
    }

    async void Button_Clicked(object sender, EventArgs e)
    {
        if (MopupService.Instance.PopupStack.Contains(this))
            await MopupService.Instance.RemovePageAsync(this);

        // The scanner page kept its camera off while this popup covered it.
        QrScannerPageHelper.TryEnableScanner();
    }
}
