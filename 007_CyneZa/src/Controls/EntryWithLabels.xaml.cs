/*
 * A labelled text-entry control whose surrounding frame is recoloured as focus and error state
 * change, with an optional show/hide toggle for password input. Bindable properties carry the
 * title, text, placeholder, error text, password flag and keyboard between the XAML view and its
 * consumers. The focus handlers and Label_PropertyChanged share one rule: a non-empty ErrorText
 * keeps the error gradient, and otherwise focus chooses between the active gradient and the idle
 * background. The eye button flips a private masking flag and applies it straight to the inner
 * entry, and focus changes are re-published through EntryFocused.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace CyneZa.Controls
{
    /// <summary>
    /// Contains text entry with title and error labels if an error occurs
    /// </summary>
    public partial class EntryWithLabels : ContentView
    {
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(EntryWithLabels), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryWithLabels), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryWithLabels), string.Empty, BindingMode.TwoWay);


        /// <summary>
        /// One-way, so the control only reads it; whether it is empty decides if focus changes may
        /// restyle the frame.
        /// </summary>
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(EntryWithLabels), string.Empty, BindingMode.OneWay);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryWithLabels), false, BindingMode.TwoWay);

        public static readonly BindableProperty KeyboardProperty =
          BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryWithLabels), Keyboard.Default, BindingMode.TwoWay);

        /// <summary>
        /// Raised on every focus of the inner entry, even while an error is shown, with this
        /// control as the event's Element.
        /// </summary>
        public event System.EventHandler<EntryFocusedEventArgs> EntryFocused;


        public string TitleText
        {
            // Bindings write through SetValue directly and skip this setter, so the extra
            // OnPropertyChanged below fires only when code assigns the property.
            get => (string)GetValue(TitleTextProperty);
            set
            {
                SetValue(TitleTextProperty, value);
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged(nameof(Placeholder));
            }
        }


        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set
            {
                SetValue(ErrorTextProperty, value);
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged(nameof(IsPassword));
            }
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set
            {
                SetValue(KeyboardProperty, value);
                OnPropertyChanged(nameof(Keyboard));
            }
        }

        /// <summary>
        /// True while the inner entry masks its text; flipped each time the eye button is clicked.
        /// </summary>
        private bool _hidePassword = true;

        public EntryWithLabels()
        {
            InitializeComponent();
        }

        private void entry_Focused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
        {
            // Skipped while an error is shown so the focus colours never overwrite the error
            // gradient.
            if (string.IsNullOrEmpty(ErrorText))
            {
                frame.Background = new LinearGradientBrush
                {
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop { Color = Color.FromArgb("#0E5F93"), Offset = 1.0f },
                        new GradientStop { Color = Color.FromArgb("#43C7D9"), Offset = 0.0f }
                    }
                };
            }
            EntryFocused?.Invoke(this, new EntryFocusedEventArgs(this));
        }

        /// <summary>
        /// Restores the idle background on focus loss, again only when there is no error to keep
        /// visible.
        /// </summary>
        private void entry_Unfocused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
        {
            if (string.IsNullOrEmpty(ErrorText))
            {
                frame.Background = new LinearGradientBrush
                {
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop { Color = Color.FromArgb("#33FFFFFF"), Offset = 1.0f },
                        new GradientStop { Color = Color.FromArgb("#33FFFFFF"), Offset = 0.0f }
                    }
                };
            }
        }

        /// <summary>
        /// Repaints the frame from the current state: error text wins, then focus picks the active
        /// gradient, otherwise the idle one.
        /// </summary>
        private void Label_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler can run before the named frame has been assigned, so it does nothing in
            // that case.
            if (frame != null)
            {
                if (string.IsNullOrEmpty(ErrorText))
                {
                    if (entry.IsFocused)
                    {
                        frame.Background = new LinearGradientBrush
                        {
                            GradientStops = new GradientStopCollection
                            {
                                new GradientStop { Color = Color.FromArgb("#0E5F93"), Offset = 1.0f },
                                new GradientStop { Color = Color.FromArgb("#43C7D9"), Offset = 0.0f }
                            }
                        };
                    }
                    else
                    {
                        frame.Background = new LinearGradientBrush
                        {
                            GradientStops = new GradientStopCollection
                            {
                                new GradientStop { Color = Color.FromArgb("#33FFFFFF"), Offset = 1.0f },
                                new GradientStop { Color = Color.FromArgb("#33FFFFFF"), Offset = 0.0f }
                            }
                        };
                    }
                }
                else
                {
                    frame.Background = new LinearGradientBrush
                    {
                        GradientStops = new GradientStopCollection
                        {
                            new GradientStop { Color = Color.FromArgb("#F6346B"), Offset = 1.0f },
                            new GradientStop { Color = Color.FromArgb("#FC3085"), Offset = 0.0f }
                        }
                    };
                }
            }
        }

        private void ImageButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender is ImageButton imgBtn)
            {
                // The glyph is picked from the state before the flip below, and the icon is 30
                // units on Android and 50 elsewhere.
                imgBtn.Source = new FontImageSource
                {
                    Glyph = _hidePassword ? "\uF209" : "\uF208",
                    FontFamily = "MaterialDesignIcons",
                    Size = DeviceInfo.Platform == DevicePlatform.Android ? 30 : 50
                };
                _hidePassword = !_hidePassword;
                // Sets the inner entry's masking directly, bypassing the IsPassword bindable
                // property. The entry is then refocused with the cursor at the end so typing
                // continues: text "abc" puts the cursor at 3, and null text puts it at 0.
                entry.IsPassword = _hidePassword;
                entry.Focus();
                entry.CursorPosition = entry.Text == null ? 0 : entry.Text.Length;
            }
        }

        private void entry_TextChanged(System.Object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
        {
            // Only password entries manage the eye button. A null new value leaves its visibility
            // unchanged.
            if (e != null && e.NewTextValue != null && IsPassword)
            {
                // Shown only while there is text: deleting the last character hides it, and typing
                // one shows it again.
                eyeImage.IsVisible = e.NewTextValue.Length == 0 ? false : true;
            }
        }

        private void entry_Completed(System.Object sender, System.EventArgs e)
        {
            // Dropping focus on completion triggers entry_Unfocused, which restores the idle
            // background when there is no error.
            entry.Unfocus();
        }
    }


    /// <summary>
    /// Carries the element that gained focus; EntryWithLabels passes itself so listeners get the
    /// whole control rather than the inner entry.
    /// </summary>
    public class EntryFocusedEventArgs : System.EventArgs
    {
        public EntryFocusedEventArgs(Microsoft.Maui.Controls.Element element)
        {
            Element = element;
        }

        public Element Element { get; }
    }
}
