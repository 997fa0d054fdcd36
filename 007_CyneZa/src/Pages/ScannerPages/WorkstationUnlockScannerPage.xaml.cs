/*
 * Runs a barcode scanner page whose camera is on only while the page is visible and the app isn't
 * asleep, and moves an instruction label below the scanner when the page resizes. The constructor
 * sets the view model, hands the scanner and grid to the base page, then subscribes to these
 * events.
 */
using BarcodeScanning;
using CyneZa.Controls;
using CyneZa.Utils;
using CyneZa.ViewModels.ScannerViewModels;
using System.ComponentModel;

namespace CyneZa.Pages.ScannerPages;

public partial class WorkstationUnlockScannerPage : BaseScannerPage
{
    public WorkstationUnlockScannerPage(WorkstationUnlockScannerViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;

        Initialize(scanner, grid);
        Appearing += WorkstationUnlockScanner_Appearing;
        Disappearing += WorkstationUnlockScanner_Disappearing;
        PropertyChanged += WorkstationUnlockScannerPage_PropertyChanged;
    }

    private void WorkstationUnlockScanner_Disappearing(object sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void WorkstationUnlockScanner_Appearing(object sender, EventArgs e)
    {
        if (AppStateContainer.IsOnSleep == false)
            TurnOnScanner();
    }

    private void WorkstationUnlockScannerPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
        {
            // Height and Width stay -1 until layout has measured the page.
            if (Height != -1 && Width != -1)
            {
                double scannerSize = Width * 0.9 - (Width * 0.1);
                // Example: Width 400 and Height 800 give scannerSize 320 and a top margin of
                // 160+320+40 = 520.
                double labelMargin = Height * 0.2 + scannerSize + (Height * 0.05);
                instructionLabel.Margin = new Thickness(40, labelMargin, 40, 0);
            }
        }
    }
}
