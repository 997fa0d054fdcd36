/*
 * Sets up a QR-only camera view whose pause state, visibility and detection command are bound to
 * the view model, then hands it and the page grid to the base scanner setup. The label is pushed
 * down below the scan square using the current window size. The scanner is turned on when the page
 * appears, unless the app is asleep, and turned off when the page disappears.
 */
using CyneZa.Behaviors;
using CyneZa.Controls;
using CyneZa.Converters;
using CyneZa.Localization;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;
using CyneZa.Views;

namespace CyneZa.Pages.ScannerPages;

public partial class RegistrationScannerPage : BaseScannerPage
{
    public RegistrationScannerPage(RegistrationScannerViewModel viewModel)
    {
        BindingContext = viewModel;

        InitializeComponent();

        var cameraView = new BarcodeScanning.CameraView
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            BarcodeSymbologies = BarcodeScanning.BarcodeFormats.QRCode,
            VibrationOnDetected = false
        };
        // The converter inverts the flag, so scanning is paused while IsAnalyzing is false.
        cameraView.SetBinding(BarcodeScanning.CameraView.PauseScanningProperty, new Binding("IsAnalyzing", converter: new InvertBooleanConverter()));
        cameraView.SetBinding(IsVisibleProperty, "IsCameraAllowed");
        cameraView.SetBinding(BarcodeScanning.CameraView.OnDetectionFinishedCommandProperty, "ScanResultCommand");

        Initialize(cameraView, grid);

        var height = Application.Current.Windows[0].Page.Height;
        var width = Application.Current.Windows[0].Page.Width;
        // The side is 0.8 of the width, e.g. width 400 gives 320.
        var squareSide = width * 0.9 - width * 0.1;
        // The label's top margin is a quarter of the height plus the side, e.g. height 800 and
        // side 320 give 520.
        var shift = height * 0.2 + squareSide + height * 0.05;
        label.Margin = new Thickness(40, shift, 40, 0);


        Appearing += ScannerPage_Appearing;
        Disappearing += ScannerPage_Disappearing;
    }

    private void ScannerPage_Disappearing(object sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void ScannerPage_Appearing(object sender, EventArgs e)
    {
        // While the app is asleep, appearing leaves the scanner off.
        if (!AppStateContainer.IsOnSleep)
        {
            TurnOnScanner();
        }
    }
}
