/*
 * Code-behind for the settings screen (class SettingsPage), bound to an injected
 * SettingsViewModel. Each settings row is a button inside a named Border. The button's Pressed and
 * Released handlers call OnPressed and OnReleased, which swap that border between a brighter and a
 * dimmer translucent white. Scrolling resets the border of any button still pressed, and the
 * custom switch gets its background and rounded shape set whenever it is panned, based on its
 * toggled state.
 */
using CustomSwitch.Events;
using CyneZa.ViewModels;

namespace CyneZa.Pages
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// The BindingContext is set before InitializeComponent, so bindings declared in the XAML
        /// already see the view model while the page is built.
        /// </summary>
        public SettingsPage(SettingsViewModel viewModel)
        {
            BindingContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// #33FFFFFF is white at alpha 0x33 (about 20%). That is brighter than the 0x1A (about 10%)
        /// rest colour, so the row looks highlighted while held.
        /// </summary>
        private void OnPressed(Border border)
        {
            border.BackgroundColor = Color.FromArgb("#33FFFFFF");
        }

        /// <summary>
        /// Restores the rest colour; the same value is used for the switch when it is off.
        /// </summary>
        private void OnReleased(Border border)
        {
            border.BackgroundColor = Color.FromArgb("#1AFFFFFF");
        }

        /// <summary>
        /// These handlers belong to the change-PIN row, so they target changePinBrdr despite their
        /// name.
        /// </summary>
        private void NoRipleEffectButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(changePinBrdr);
        }

        private void NoRipleEffectButton_Released(object sender, EventArgs e)
        {
            OnReleased(changePinBrdr);
        }

        private void GuideButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(guideBrdr);
        }

        private void GuideButton_Released(object sender, EventArgs e)
        {
            OnReleased(guideBrdr);
        }

        private void HelpButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(helpBrdr);
        }

        private void HelpButton_Released(object sender, EventArgs e)
        {
            OnReleased(helpBrdr);
        }

        private void AboutAppButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(aboutAppBrdr);
        }

        private void AboutAppButton_Released(object sender, EventArgs e)
        {
            OnReleased(aboutAppBrdr);
        }

        private void ExitButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(exitBrdr);
        }

        private void ExitButton_Released(object sender, EventArgs e)
        {
            OnReleased(exitBrdr);
        }

        private void LanguageButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(languageBrdr);
        }

        private void LanguageButton_Released(object sender, EventArgs e)
        {
            OnReleased(languageBrdr);
        }

        private void SendReportButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(sendReportBrdr);
        }

        private void SendReportButton_Released(object sender, EventArgs e)
        {
            OnReleased(sendReportBrdr);
        }        

        private void AdvancedSettingsAppButton_Pressed(object sender, EventArgs e)
        {
            OnPressed(advancedSettingsAppBrdr);
        }

        private void AdvancedSettingsAppButton_Released(object sender, EventArgs e)
        {
            OnReleased(advancedSettingsAppBrdr);
        }

        /// <summary>
        /// Does nothing if the sender is not a CustomSwitch. Otherwise it sets the look from
        /// IsToggled at the time of the pan event.
        /// </summary>
        private void CustomSwitch_SwitchPanUpdate(object sender, SwitchPanUpdatedEventArgs e)
        {
            CustomSwitch.CustomSwitch cs = sender as CustomSwitch.CustomSwitch;
            if (cs != null)
            {
                if (cs.IsToggled)
                {
                    // When on, the background is a gradient from #43C7D9 at offset 0 to #0E5F93 at
                    // offset 1.
                    cs.Background = new LinearGradientBrush(new GradientStopCollection{new GradientStop(Color.FromArgb("#43C7D9"), 0.0f),
                                                                                 new GradientStop(Color.FromArgb("#0E5F93"), 1f)});
                    cs.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 };
                }
                else
                {
                    // When off, it uses the same translucent white as a released row, so it blends
                    // with the other settings rows.
                    cs.Background = new SolidColorBrush(Color.FromArgb("#1AFFFFFF"));
                    cs.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 };
                }
            }
        }

        /// <summary>
        /// Any button still reporting IsPressed gets its border set back to the rest colour. Each
        /// check is independent, so several borders can be reset by one scroll event.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if(changePinButton.IsPressed)
            {
                OnReleased(changePinBrdr);
            }
            if (guideButton.IsPressed)
            {
                OnReleased(guideBrdr);
            }
            if (helpButton.IsPressed)
            {
                OnReleased(helpBrdr);
            }
            if (aboutAppButton.IsPressed)
            {
                OnReleased(aboutAppBrdr);
            }
            if (advancedSettingsAppButton.IsPressed)
            {
                OnReleased(advancedSettingsAppBrdr);
            }
            if (exitButton.IsPressed)
            {
                OnReleased(exitBrdr);
            }
            if (languageButton.IsPressed)
            {
                OnReleased(languageBrdr);
            }
            if (sendReportButton.IsPressed)
            {
                OnReleased(sendReportBrdr);
            }
        }
    }
}
