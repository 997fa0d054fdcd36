/*
 * Page that binds its view model, hands its scanner and grid to the base class, and turns the
 * scanner on when shown (unless the app is asleep) and off when hidden. Whenever its size changes
 * it also places an info label below the scan area.
 */
using CyneZa.Controls;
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

    private void AddWorkstationScannerPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
        {
            // Height and Width are -1 until the first layout, so the label stays where it is until
            // both are known.
            if(Height != -1 && Width != -1)
            {
                // The scan area is taken to be 0.8 of the width; for a 400x800 page that gives
                // 320, so the label's top margin is 160 + 320 + 40 = 520.
                var usedScreenHeigh = Width * 0.9 - Width * 0.1;

                var toolbarHeight = Height * 0.2;
                var bottomMargin = Height * 0.05;
                var infoLabelTopMargin = toolbarHeight + usedScreenHeigh + bottomMargin;

                label.Margin = new Thickness(40, infoLabelTopMargin, 40, 0);
            } 
        }
    }

    private void AddWorkstationScannerPage_Disappearing(object sender, EventArgs e)
    {
        TurnOffScanner();
    }

    private void AddWorkstationScannerPage_Appearing(object sender, EventArgs e)
    {
        // Keeps the camera off if the page reappears while the app is flagged as asleep.
        if (!AppStateContainer.IsOnSleep)
        {
            TurnOnScanner();
        }
    }
}
