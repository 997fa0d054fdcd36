/*
 * Sets up a PIN entry view with a bindable PIN length, a fixed set of digit models and a change
 * event. The constructor loads the XAML layout before it builds the number buttons.
 */
using ValvavanMobile.MAUI.Resources;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace CyneZa.Views;

public partial class PinView : ContentView
{
    public event EventHandler<PinCode> OnPinCodeChanged;
    /// <summary>
    /// Bindable so the length can be set from XAML or a binding, and it defaults to six digits.
    /// </summary>
    public static BindableProperty PinLengthProperty =
        BindableProperty.Create(nameof(PinLength), typeof(int), typeof(PinView), defaultValue: 6);

    public int PinLength
    {
        get { return (int)GetValue(PinLengthProperty); }
        set { SetValue(PinLengthProperty, value); }
    }

    bool _isPasswordVisible = false;

    /// <summary>
    /// Digits are listed 1 through 9 and then 0, so zero is the last entry.
    /// </summary>
    List<PinDigitModel> _numbersForButtons = new List<PinDigitModel>()
    {
        new PinDigitModel('1'),
        new PinDigitModel('2'),
        new PinDigitModel('3'),
        new PinDigitModel('4'),
        new PinDigitModel('5'),
        new PinDigitModel('6'),
        new PinDigitModel('7'),
        new PinDigitModel('8'),
        new PinDigitModel('9'),
        new PinDigitModel('0')
    };

    List<Border> _pinCodeButtons = new List<Border>();

    public PinView()
    {
        // Runs first so the XAML elements exist before InitializeNumberButtons runs.
        InitializeComponent();

        InitializeNumberButtons();
    }
}
