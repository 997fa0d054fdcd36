/*
 * Code-behind for a settings page that receives its view model through the constructor and uses it
 * as the binding context. A button sends a back-button press to the first window's page. A custom
 * switch restyles itself during pan updates: a two-stop gradient when toggled on, a faint
 * translucent fill when off.
 */
using Valvavan.BLE.Mobile;
using CyneZa.Resources;
using CyneZa.ViewModels;
using Microsoft.Maui.Storage;

namespace CyneZa.Pages;

public partial class AdvancedSettingsPage : ContentPage
{
    public AdvancedSettingsPage(AdvancedSettingsViewModel viewModel)
    {
        // The context is set before InitializeComponent, so the XAML's bindings find the view
        // model as they are created.
        BindingContext = viewModel;

        InitializeComponent();

    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // This expects at least one open window and sends the back press to the root page of the
        // first one.
        Application.Current.Windows[0].Page.SendBackButtonPressed();
    }

    private void CustomSwitch_SwitchPanUpdate(object sender, CustomSwitch.Events.SwitchPanUpdatedEventArgs e)
    {
        var switchPanUpdate = sender as CustomSwitch.CustomSwitch;
        // The cast yields null for any other sender, and the handler then does nothing.
        if (switchPanUpdate is not null)
        {
            if (switchPanUpdate.IsToggled)
            {
                switchPanUpdate.Background = new LinearGradientBrush(
                                                   [
                                                        new GradientStop(
                                                            Color.FromArgb("#43C7D9"), 0f),
                                                        new GradientStop(
                                                            Color.FromArgb("#0E5F93"), 1f)
                                                   ]);

                switchPanUpdate.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = 20
                };
            }
            else
            {
                switchPanUpdate.Background = new SolidColorBrush(Color.FromArgb("#1AFFFFFF"));
                // Both branches set the same rounded shape, so the corner radius stays 20 in
                // either state.
                switchPanUpdate.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = 20
                };
            }
        }
    }
}
