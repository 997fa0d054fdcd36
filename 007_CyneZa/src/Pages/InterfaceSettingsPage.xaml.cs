/*
 * Code-behind for a settings page: it binds the injected view model, sends back presses to the
 * first window's page, lightens a language border while it is pressed, and restyles custom
 * switches as they are dragged.
 */
using CustomSwitch.Events;
using CyneZa.ViewModels;
using Microsoft.Maui.Controls.Shapes;

namespace CyneZa.Pages;

public partial class InterfaceSettingsPage : ContentPage
{
    public InterfaceSettingsPage(InterfaceSettingsViewModel viewModel)
    {
        // Set before InitializeComponent so bindings created there find the view model at once.
        BindingContext = viewModel;
        InitializeComponent();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // Acts like a hardware back press on the first open window's page.
        Application.Current.Windows[0].Page.SendBackButtonPressed();
    }

    private void LanguageButton_Pressed(object sender, EventArgs e)
    {
        // Raises the white overlay's alpha from 0x1A to 0x33; Released restores 0x1A.
        languageBrdr.BackgroundColor = Color.FromArgb("#33FFFFFF");
    }

    private void LanguageButton_Released(object sender, EventArgs e)
    {
        languageBrdr.BackgroundColor = Color.FromArgb("#1AFFFFFF");
    }

    private void CustomSwitch_SwitchPanUpdate(object sender, SwitchPanUpdatedEventArgs e)
    {
        if (sender is not CustomSwitch.CustomSwitch switchElement)
            return;

        // Toggled switches get a two-stop gradient and untoggled ones a faint white fill, both
        // with a 20-radius rounded stroke.
        if (switchElement.IsToggled)
        {
            switchElement.Background = new LinearGradientBrush
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop
                    {
                        Color = Color.FromArgb("#43C7D9"),
                        Offset = 0.0f
                    },
                    new GradientStop
                    {
                        Color = Color.FromArgb("#0E5F93"),
                        Offset = 1.0f
                    },
                }
            };

            switchElement.StrokeShape = new RoundRectangle { CornerRadius = 20 };
        }
        else
        {
            switchElement.Background = new SolidColorBrush(Color.FromArgb("#1AFFFFFF"));
            switchElement.StrokeShape = new RoundRectangle { CornerRadius = 20 };
        }
    }
}
