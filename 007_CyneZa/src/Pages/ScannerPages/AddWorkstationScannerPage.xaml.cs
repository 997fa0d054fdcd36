/*
 * Hosts a MAUI barcode scanner page: it binds the supplied view model, hands the scanner and grid
 * to the base page, and hooks lifecycle events. The scanner runs while the page is visible and the
 * app is not asleep, and size changes move the label below the scan frame.
 */
using BarcodeScanning;
using CommunityToolkit.Mvvm.Messaging;
using CyneZa.Controls;
using Microsoft.Maui.Layouts;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;
using System.ComponentModel;

namespace CyneZa.Pages.ScannerPages;

public partial class AddWorkstationScannerPage : BaseScannerPage
{
    public AddWorkstationScannerPage(AddWorkstationScannerViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        Initialize(scanner, grid);

        Appearing += AddWorkstationScannerPage_Appearing;
        Disappearing += AddWorkstationScannerPage_Disappearing;
        PropertyChanged += AddWorkstationScannerPage_PropertyChanged;
    }

    private void AddWorkstationScannerPage_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Height" || e.PropertyName == "Width")
        {
            // MAUI reports -1 before layout, so skip until both sizes exist.
            if (Height != -1 && Width != -1)
            {
                // Frame spans 80% of the width, e.g. Width 400 gives 320.
                double frameSize = Width * 0.9 - Width * 0.1;
                // With Height 800 and Width 400: 160 + 320 + 40 = 520.
                double y = Height * 0.2 + frameSize + Height * 0.05;

                label.Margin = new Thickness(40, y, 40, 0);
            }
        }
    }

    private void AddWorkstationScannerPage_Disappearing(object? sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void AddWorkstationScannerPage_Appearing(object? sender, EventArgs e)
    {
        if (!AppStateContainer.IsOnSleep)
            TurnOnScanner();
    }
}
