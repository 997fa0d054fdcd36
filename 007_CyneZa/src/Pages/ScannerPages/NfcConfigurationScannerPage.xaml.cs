/*
 * Builds a QR-only camera view in code and binds its pause state, visibility and detection command
 * to the view model, then passes it with the page's grid to the base class. The page turns the
 * camera on when it appears, unless the app is asleep, and off when it disappears. Size changes
 * move the label below the scanner area.
 */
using System.ComponentModel;
using BarcodeScanning;
using CyneZa.Behaviors;
using CyneZa.Controls;
using CyneZa.Converters;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;

namespace CyneZa.Pages.ScannerPages;

public partial class NfcConfigurationScannerPage : BaseScannerPage
{
    public NfcConfigurationScannerPage(
        NfcConfigurationScannerViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
        var camera = new CameraView()
        {
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            BarcodeSymbologies = BarcodeFormats.QRCode,
            VibrationOnDetected = false
        };
        // The converter inverts IsAnalyzing, so scanning pauses whenever the view model is not
        // analyzing.
        camera.SetBinding(CameraView.PauseScanningProperty,
            new Binding(nameof(NfcConfigurationScannerViewModel.IsAnalyzing), converter: new InvertBooleanConverter()));
        camera.SetBinding(IsVisibleProperty, new Binding(nameof(NfcConfigurationScannerViewModel.IsCameraAllowed)));
        camera.SetBinding(CameraView.OnDetectionFinishedCommandProperty,
            new Binding(nameof(NfcConfigurationScannerViewModel.ScanResultCommand)));

        Initialize(camera, grid);

        Appearing += ScannerPage_Appearing;
        Disappearing += ScannerPage_Disappearing;
        PropertyChanged += NfcConfigurationScannerPage_PropertyChanged;
    }

    void NfcConfigurationScannerPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
        {
            // Height and Width are -1 until layout has run, so the margin is set only once both
            // are real.
            if (Height != -1 && Width != -1)
            {
                // This is 80% of the width; for example, a width of 400 gives 360 - 40 = 320.
                var scannerWidth = Width * 0.9 - Width * 0.1;
                // With a height of 800 and a scanner width of 320, the top margin is 160 + 320 +
                // 40 = 520.
                var marginTop = Height * 0.2 + scannerWidth + Height * 0.05;
                label.Margin = new Thickness(40, marginTop, 40, 0);
            }
        }
    }

    private void ScannerPage_Disappearing(object sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void ScannerPage_Appearing(object sender, EventArgs e)
    {
        if (!AppStateContainer.IsOnSleep)
        {
            TurnOnScanner();
        }
    }
}
