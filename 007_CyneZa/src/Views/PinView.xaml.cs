/*
 * A PIN entry pad for .NET MAUI. The digit buttons append to the bindable Pin string, up to
 * PinLength characters. Every change to Pin goes through OnPinChanged, which repaints the dots in
 * stackLayout, raises PinChanged and calls TrySubmit. When the length reaches PinLength, TrySubmit
 * runs the submit command and event and then resets Pin to empty. That reset passes through
 * OnPinChanged again and clears the dots. Two layout handlers size the keypad grid rows from the
 * display width or from button1's measured width.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace CyneZa.Views;

public partial class PinView : ContentView
{
    /// <summary>
    /// Raised from OnPinChanged on every Pin change, including the reset to empty after a submit,
    /// so subscribers also see an empty string.
    /// </summary>
    public event EventHandler<PinChangedEventArg> PinChanged;
    /// <summary>
    /// Raised once per full-length PIN, after PinSubmitCommand has had its chance to run and before
    /// Pin is cleared.
    /// </summary>
    public event EventHandler<PinSubmitEventArg> PinSubmit;

    public PinView()
    {
        // Creates the named elements stackLayout, grid and button1 that the handlers below use.
        InitializeComponent();
    }

    public static readonly BindableProperty SpacingProperty =
    BindableProperty.Create(nameof(Spacing), typeof(double), typeof(PinView), defaultValue: 5.0);

    public static readonly BindableProperty PinLengthProperty =
    BindableProperty.Create(nameof(PinLength), typeof(int), typeof(PinView), defaultValue: 6);

    public static readonly BindableProperty DotSpacingProperty =
        BindableProperty.Create(nameof(DotSpacing), typeof(double), typeof(PinView), defaultValue: 30.0);

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create(nameof(LabelText), typeof(string), typeof(PinView), defaultValue: "");

    public static readonly BindableProperty ErrorMessageProperty =
        BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(PinView), defaultValue: "");

    public static readonly BindableProperty IsWrongProperty =
        BindableProperty.Create(nameof(IsWrong), typeof(bool), typeof(PinView), defaultValue: false);

    public static readonly BindableProperty IsVisibleAttemptsProperty =
        BindableProperty.Create(nameof(IsVisibleAttempts), typeof(bool), typeof(PinView), defaultValue: false);

    public static readonly BindableProperty HasBiometricButtonProperty =
        BindableProperty.Create(nameof(HasBiometricButton), typeof(bool), typeof(PinView), defaultValue: true);

    public static readonly BindableProperty CountOfAttemptsProperty =
        BindableProperty.Create(nameof(CountOfAttempts), typeof(int), typeof(PinView), defaultValue: 7);

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    public double DotSpacing
    {
        get => (double)GetValue(DotSpacingProperty);
        set => SetValue(DotSpacingProperty, value);
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public bool IsWrong
    {
        get => (bool)GetValue(IsWrongProperty);
        set => SetValue(IsWrongProperty, value);
    }

    public bool IsVisibleAttempts
    {
        get => (bool)GetValue(IsVisibleAttemptsProperty);
        set => SetValue(IsVisibleAttemptsProperty, value);
    }

    public bool HasBiometricButton
    {
        get => (bool)GetValue(HasBiometricButtonProperty);
        set => SetValue(HasBiometricButtonProperty, value);
    }

    public int CountOfAttempts
    {
        get => (int)GetValue(CountOfAttemptsProperty);
        set => SetValue(CountOfAttemptsProperty, value);
    }

    public int PinLength
    {
        get => (int)GetValue(PinLengthProperty);
        set => SetValue(PinLengthProperty, value);
    }

    public static readonly BindableProperty DotColorProperty =
        BindableProperty.Create(nameof(DotColor), typeof(Color), typeof(PinView), defaultValue: Colors.Black);

    public static readonly BindableProperty DotSizeProperty =
        BindableProperty.Create(nameof(DotSize), typeof(double), typeof(PinView), defaultValue: 15.0);

    public static readonly BindableProperty DotEmptyColorProperty =
        BindableProperty.Create(nameof(DotEmptyColor), typeof(Color), typeof(PinView), defaultValue: Colors.LightGray);

    public static readonly BindableProperty DotBorderColorProperty =
        BindableProperty.Create(nameof(DotBorderColor), typeof(Color), typeof(PinView), defaultValue: Colors.Gray);

    public static readonly BindableProperty PinSubmitCommandProperty =
        BindableProperty.Create(nameof(PinSubmitCommand), typeof(ICommand), typeof(PinView), null, BindingMode.TwoWay);

    /// <summary>
    /// Pin is TwoWay, so digits typed here flow back to a bound view model. Its propertyChanged
    /// callback drives all repainting and submission. Setting the same value again does not fire
    /// that callback.
    /// </summary>
    public static readonly BindableProperty PinProperty =
        BindableProperty.Create(nameof(Pin), typeof(string), typeof(PinView), defaultValue: string.Empty, BindingMode.TwoWay, propertyChanged: OnPinChanged);

    public static readonly BindableProperty ButtonSizeProperty =
        BindableProperty.Create(nameof(ButtonSize), typeof(double), typeof(PinView), defaultValue: 60.0);

    public static readonly BindableProperty ButtonCornerRadiusProperty =
        BindableProperty.Create(nameof(ButtonCornerRadius), typeof(int), typeof(PinView), defaultValue: 60);

    public static readonly BindableProperty ButtonColorProperty =
        BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(PinView), defaultValue: Colors.Transparent);

    public static readonly BindableProperty ButtonTextColorProperty =
        BindableProperty.Create(nameof(ButtonTextColor), typeof(Color), typeof(PinView), defaultValue: Colors.Black);

    public static readonly BindableProperty BiometricButtonImageSourceProperty =
        BindableProperty.Create(nameof(BiometricButtonImageSource), typeof(ImageSource), typeof(PinView), null);

    public static readonly BindableProperty DeleteButtonImageSourceProperty =
        BindableProperty.Create(nameof(DeleteButtonImageSource), typeof(ImageSource), typeof(PinView), null);

    public static readonly BindableProperty BiometricCommandProperty =
        BindableProperty.Create(nameof(BiometricCommand), typeof(ICommand), typeof(PinView), null, BindingMode.TwoWay);

    public Color DotColor
    {
        get => (Color)GetValue(DotColorProperty);
        set => SetValue(DotColorProperty, value);
    }

    public double DotSize
    {
        get => (double)GetValue(DotSizeProperty);
        set => SetValue(DotSizeProperty, value);
    }

    public Color DotEmptyColor
    {
        get => (Color)GetValue(DotEmptyColorProperty);
        set => SetValue(DotEmptyColorProperty, value);
    }

    public Color DotBorderColor
    {
        get => (Color)GetValue(DotBorderColorProperty);
        set => SetValue(DotBorderColorProperty, value);
    }

    public ICommand PinSubmitCommand
    {
        get => (ICommand)GetValue(PinSubmitCommandProperty);
        set => SetValue(PinSubmitCommandProperty, value);
    }

    public string Pin
    {
        get => (string)GetValue(PinProperty);
        set => SetValue(PinProperty, value);
    }

    public double ButtonSize
    {
        get => (double)GetValue(ButtonSizeProperty);
        set => SetValue(ButtonSizeProperty, value);
    }

    public int ButtonCornerRadius
    {
        get => (int)GetValue(ButtonCornerRadiusProperty);
        set => SetValue(ButtonCornerRadiusProperty, value);
    }

    public Color ButtonColor
    {
        get => (Color)GetValue(ButtonColorProperty);
        set => SetValue(ButtonColorProperty, value);
    }

    public Color ButtonTextColor
    {
        get => (Color)GetValue(ButtonTextColorProperty);
        set => SetValue(ButtonTextColorProperty, value);
    }

    public ImageSource BiometricButtonImageSource
    {
        get => (ImageSource)GetValue(BiometricButtonImageSourceProperty);
        set => SetValue(BiometricButtonImageSourceProperty, value);
    }

    public ImageSource DeleteButtonImageSource
    {
        get => (ImageSource)GetValue(DeleteButtonImageSourceProperty);
        set => SetValue(DeleteButtonImageSourceProperty, value);
    }

    public ICommand BiometricCommand
    {
        get => (ICommand)GetValue(BiometricCommandProperty);
        set => SetValue(BiometricCommandProperty, value);
    }

    /// <summary>
    /// Paints the dots before raising PinChanged, so handlers see the view already matching the new
    /// value. TrySubmit runs last, so it only acts once the new value is in place.
    /// </summary>
    private static void OnPinChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = bindable as PinView;
        control.RenderPin(newValue?.ToString());

        control?.PinChanged?.Invoke(control, new PinChangedEventArg(control, (string)newValue));

        control?.TrySubmit();
    }

    /// <summary>
    /// The submit path only proceeds when the length equals PinLength exactly. For the reset call
    /// made after clearing Pin, the length is 0, so that call does nothing and the recursion stops.
    /// </summary>
    public async void TrySubmit()
    {
        if (Pin?.Length == PinLength)
        {
            // animate the last one pin
            Fill(stackLayout.Children[PinLength - 1] as Ellipse, true);
            // The 200 ms pause keeps the full row visible before the clear. The digit handlers
            // refuse input while Pin is at full length, so no digit can be added meanwhile.
            await Task.Delay(200);

            // CanExecute is asked with null, but Execute receives the PIN string. A command whose
            // check depends on its parameter therefore sees null here.
            if (PinSubmitCommand?.CanExecute(null) ?? false)
            {
                PinSubmitCommand?.Execute(Pin);
            }

            PinSubmit?.Invoke(this, new PinSubmitEventArg(this, Pin));

            // The reset re-enters OnPinChanged, which repaints every dot as empty and raises
            // PinChanged with an empty string.
            Pin = string.Empty;
        }
    }

    /// <summary>
    /// Expects stackLayout to hold at least PinLength children in order, each an Ellipse. For
    /// example, with PinLength 6 and "123", dots 0 to 2 are filled and dots 3 to 5 are not.
    /// </summary>
    private void RenderPin(string newValue)
    {
        // Returns early when stackLayout has not been created by InitializeComponent yet.
        if (stackLayout == null)
        {
            return;
        }

        // A null PIN counts as zero entered digits.
        var pinLength = newValue?.Length ?? 0;

        for (int i = 0; i < PinLength; i++)
        {
            Fill(stackLayout.Children[i] as Ellipse, i < pinLength);
        }
    }

    /// <summary>
    /// An entered digit paints its dot white. Any other dot takes DotColor, and a later DotColor
    /// change only shows after the next repaint.
    /// </summary>
    void Fill(Ellipse ellipse, bool isFill)
    {
        if (isFill)
        {
            ellipse.Fill = Colors.White;
            return;
        }

        ellipse.Fill = DotColor;
    }

    /// <summary>
    /// Each digit handler appends one character only while Pin is shorter than PinLength. Reaching
    /// the limit is what sets off TrySubmit through OnPinChanged.
    /// </summary>
    void Button1_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "1";
    }

    void Button2_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "2";
    }

    void Button3_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "3";
    }

    void Button4_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "4";
    }

    void Button5_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "5";
    }

    void Button6_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "6";
    }

    void Button7_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "7";
    }

    void Button8_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "8";
    }

    void Button9_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "9";
    }

    void Button0_Clicked(object sender, EventArgs e)
    {
        if (Pin.Length < PinLength)
            Pin += "0";
    }

    /// <summary>
    /// Removes the last character, so "1234" becomes "123". That change repaints the dots and
    /// raises PinChanged like any other. Nothing happens on an empty PIN.
    /// </summary>
    void Delete_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrEmpty(Pin)) return;

        if (Pin.Length > 0)
            Pin = Pin.Substring(0, Pin.Length - 1);
    }

    /// <summary>
    /// Hands whatever digits have been typed so far to BiometricCommand, often an empty string. Pin
    /// is cleared whether or not the command could execute.
    /// </summary>
    void Fingerprint_Clicked(object sender, EventArgs e)
    {
        if (BiometricCommand?.CanExecute(null) ?? false)
        {
            BiometricCommand?.Execute(Pin);
        }

        Pin = string.Empty;
    }

    /// <summary>
    /// Shows a pressed state by widening the border of the touched button to 6. Button_Released
    /// sets it back to 0, so the two must stay paired on the same buttons.
    /// </summary>
    void Button_Pressed(object sender, EventArgs e)
    {
        var button = sender as Button;
        button.BorderWidth = 6;
    }

    void Button_Released(object sender, EventArgs e)
    {
        var button = sender as Button;
        button.BorderWidth = 0;
    }

    /// <summary>
    /// Reacts only to size changes of button1, and only once both sides are positive, which skips
    /// the zero-sized layout passes.
    /// </summary>
    void button1_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Width" || e.PropertyName == "Height")
        {
            if (button1.Width > 0 && button1.Height > 0)
            {
                // The target row height is 60 percent of button1's width. Rows are only set to it
                // when the button is taller than that, so this pass only ever shrinks rows. For
                // example, width 100 and height 80 give size 60, and since 80 is more than 60,
                // every row becomes 60.
                double size = button1.Width * 0.6;
                if (button1.Height > size)
                {
                    foreach (var rowDefenition in grid.RowDefinitions)
                    {
                        rowDefenition.Height = new GridLength(size);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets an initial row height once the grid loads, before button1_PropertyChanged may shrink
    /// the rows further.
    /// </summary>
    void grid_Loaded(System.Object sender, System.EventArgs e)
    {
        foreach (var rowDefenition in grid.RowDefinitions)
        {
            // MainDisplayInfo.Width is in pixels, so dividing by Density gives device-independent
            // units. A third of that, times 0.53, becomes the row height. For example, 1080 px at
            // density 3 gives 360, then 120, then 63.6. The value is the same for every row.
            double height = (DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) / 3 * 0.53;
            rowDefenition.Height = new GridLength(height);
        }
    }
}
