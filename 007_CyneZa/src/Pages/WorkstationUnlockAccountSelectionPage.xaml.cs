#if IOS
using CoreGraphics;
#endif
using CyneZa.ViewModels;
using Microsoft.Maui;

namespace CyneZa.Pages;

public partial class WorkstationUnlockAccountSelectionPage : ContentPage
{
    private bool _isToolbarCustomized;

    public WorkstationUnlockAccountSelectionPage(WorkstationUnlockAccountSelectionViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
        PropertyChanged += WorkstationUnlockAccountSelectionPage_PropertyChanged;
        Appearing += WorkstationUnlockAccountSelectionPage_Appearing;
    }

    private void WorkstationUnlockAccountSelectionPage_Appearing(object sender, EventArgs e)
    {
    }

    private void WorkstationUnlockAccountSelectionPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_isToolbarCustomized)
            return;

#if IOS
        // Customize the toolbar item title appearance
        if (ToolbarItems.Count > 0)
        {
            // Handler stays null until the platform view exists, so this waits for a later
            // property change.
            if (Handler is IPlatformViewHandler pageHandler)
            {
                var navigationBar = pageHandler.ViewController!.NavigationController!.NavigationBar;
                var backButtonAppearance = new UIKit.UIBarButtonItemAppearance(UIKit.UIBarButtonItemStyle.Plain);
                var backButtonAttributes = new UIKit.UIStringAttributes
                {
                    Font = UIKit.UIFont.FromName("Montserrat-Bold", 16)
                };
                // Only the Font attribute is set, so the single key pairs with the single value;
                // the keys are recast as NSString to fit the typed dictionary.
                var updatedAttributes = new Foundation.NSDictionary<Foundation.NSString, Foundation.NSObject>(
                    new Foundation.NSString[] { backButtonAttributes.Dictionary.Keys[0] as Foundation.NSString },
                    backButtonAttributes.Dictionary.Values);
                backButtonAppearance.Normal.TitleTextAttributes = updatedAttributes;
                backButtonAppearance.Highlighted.TitleTextAttributes = updatedAttributes;

                var navigationBarAppearance = navigationBar.StandardAppearance;
                navigationBarAppearance.ButtonAppearance = backButtonAppearance;

                // All three appearances are assigned so compact and scrolled states match.
                navigationBar.StandardAppearance = navigationBarAppearance;
                navigationBar.CompactAppearance = navigationBarAppearance;
                navigationBar.ScrollEdgeAppearance = navigationBarAppearance;

                // Set only after the appearance is applied, so a missing handler or empty toolbar
                // leaves it to retry.
                _isToolbarCustomized = true;
            }
        }
#endif
    }
}
