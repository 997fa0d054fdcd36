/*
 * Builds a QR-only camera view for the registration scanner, binds its pause state, visibility and
 * detection command to the view model, and hands it with the grid to the base page. It then pushes
 * a label below a square region sized from the window. Scanning starts when the page appears,
 * unless the app is flagged as sleeping, and stops when it disappears.
 */
using BarcodeScanning;
using CommunityToolkit.Maui.Views;
using CyneZa.Behaviors;
using CyneZa.Controls;
using CyneZa.Converters;
using CyneZa.Resources;
using CyneZa.Services;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using System;

namespace CyneZa.Pages.ScannerPages
{
    public partial class RegistrationScannerPage : BaseScannerPage
    {
        public RegistrationScannerPage(RegistrationScannerViewModel viewModel)
        {
            BindingContext = viewModel;

            InitializeComponent();
            var cameraView = new CameraView()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BarcodeSymbologies = BarcodeFormats.QRCode,
                VibrationOnDetected = false
            };
            // The inverter pauses scanning whenever IsAnalyzing is false.
            cameraView.SetBinding(CameraView.PauseScanningProperty, new Binding("IsAnalyzing", converter: new InvertBooleanConverter()));
            cameraView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCameraAllowed"));
            cameraView.SetBinding(CameraView.OnDetectionFinishedCommandProperty, new Binding("ScanResultCommand"));

            Initialize(cameraView, grid);

            double height = Application.Current.Windows[0].Page.Height;
            double width = Application.Current.Windows[0].Page.Width;
            double leftOffsetForSquare = width * 0.1;
            // The square spans 10% to 90% of the width: for width 400 the offset is 40 and the
            // side is 320.
            double recheckingRectangleSideSize = (width * 0.9) - leftOffsetForSquare;
            // With height 800 and side 320 this gives 160 + 320 + 40 = 520.
            double topOffSetFoBottomText = height * 0.2 + recheckingRectangleSideSize + height * 0.05;

            label.Margin = new Thickness(40, topOffSetFoBottomText, 40, 0);

            Appearing += ScannerPage_Appearing;
            Disappearing += ScannerPage_Disappearing;
        }

        private void ScannerPage_Disappearing(object sender, EventArgs e)
        {
            TurnOffScanner();
        }

        private void ScannerPage_Appearing(object sender, EventArgs e)
        {
            // The camera stays off while the shared app state reports sleep.
            if (!CyneZa.Utils.AppStateContainer.IsOnSleep)
            {
                TurnOnScanner();
            }
        }
    }
}
