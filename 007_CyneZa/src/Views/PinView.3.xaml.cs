/*
 * Registers the bindable properties that configure PinView: layout spacing, PIN length, label and
 * error texts, attempt display, dot and button styling, image sources and the commands for
 * submitting a PIN and triggering biometrics. Each field calls BindableProperty.Create with the
 * property name, its type, PinView as owner and a default value, so the registrations exist once
 * per type and all instances share them. Pin is the only property registered two-way and the only
 * one with a change callback, OnPinChanged; every other property flows one way from its source
 * into the control.
 */
using System.Windows.Input;

namespace CyneZa.Views;

/// <summary>
/// Represents a control that displays a PIN entry interface with customizable dot indicators, buttons, and labels.
/// </summary>
/// <remarks>The PinView control provides a visual PIN entry system, including configurable PIN length, dot
/// appearance, digit input buttons, and error feedback. It is suitable for use in authentication screens or secure input
/// scenarios where numeric PIN codes are required. All aspects of the control's appearance and behavior can be
/// customized through bindable properties, making it adaptable to a variety of user interface styles and
/// requirements.</remarks>
public partial class PinView : ContentView
    {
        /// <summary>
        /// The default is written as 16.0 rather than 16 because BindableProperty.Create expects a
        /// non-null default to match the declared return type, and a boxed int is not a double.
        /// </summary>
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(
            nameof(Spacing), typeof(double), typeof(PinView), 16.0,
            BindingMode.OneWay);

        /// <summary>
        /// Defaults to four digits; the dot spacing, size and colour properties below style these
        /// positions.
        /// </summary>
        public static readonly BindableProperty PinLengthProperty = BindableProperty.Create(
            nameof(PinLength), typeof(int), typeof(PinView), 4,
            BindingMode.OneWay);

        public static readonly BindableProperty DotSpacingProperty = BindableProperty.Create(
            nameof(DotSpacing), typeof(double), typeof(PinView), 4.0, BindingMode.OneWay);

        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText), typeof(string), typeof(PinView), "Enter a PIN", BindingMode.OneWay);

        public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(
            nameof(ErrorMessage), typeof(string), typeof(PinView), "Wrong PIN code!", BindingMode.OneWay);

        /// <summary>
        /// Starts false, so the view begins in its non-error state.
        /// </summary>
        public static readonly BindableProperty IsWrongProperty = BindableProperty.Create(
            nameof(IsWrong), typeof(bool), typeof(PinView), false, BindingMode.OneWay);

        public static readonly BindableProperty IsVisibleAttemptsProperty = BindableProperty.Create(
            nameof(IsVisibleAttempts), typeof(bool), typeof(PinView), false, BindingMode.OneWay);

        public static readonly BindableProperty HasBiometricButtonProperty = BindableProperty.Create(
            nameof(HasBiometricButton), typeof(bool), typeof(PinView), false, BindingMode.OneWay);

        /// <summary>
        /// Defaults to 10 attempts.
        /// </summary>
        public static readonly BindableProperty CountOfAttemptsProperty = BindableProperty.Create(
            nameof(CountOfAttempts), typeof(int), typeof(PinView), 10, BindingMode.OneWay);

        /// <summary>
        /// FromArgb reads the eight hex digits as alpha then RGB, giving white at alpha 0x10, about
        /// 6% opacity; the button colour below uses the same value with a leading '#'.
        /// </summary>
        public static readonly BindableProperty DotColorProperty = BindableProperty.Create(
            nameof(DotColor), typeof(Color), typeof(PinView), Color.FromArgb("10FFFFFF"), BindingMode.OneWay);

        public static readonly BindableProperty DotSizeProperty = BindableProperty.Create(
           nameof(DotSize), typeof(double), typeof(PinView), 12.0, BindingMode.OneWay);

        public static readonly BindableProperty DotEmptyColorProperty = BindableProperty.Create(
           nameof(DotEmptyColor), typeof(Color), typeof(PinView), Colors.Transparent,
           BindingMode.OneWay);

        /// <summary>
        /// The Color constructor takes float red, green and blue in the 0 to 1 range, with alpha
        /// defaulting to fully opaque.
        /// </summary>
        public static readonly BindableProperty DotBorderColorProperty = BindableProperty.Create(
           nameof(DotBorderColor), typeof(Color), typeof(PinView), new Color(0.957f, 0.997f, 1f),
           BindingMode.OneWay);

        /// <summary>
        /// Defaults to null, so no command is set until one is bound.
        /// </summary>
        public static readonly BindableProperty PinSubmitCommandProperty = BindableProperty.Create(
           nameof(PinSubmitCommand), typeof(ICommand), typeof(PinView), default,
           BindingMode.OneWay);

        /// <summary>
        /// TwoWay lets the value this control assigns flow back to the bound source; OnPinChanged
        /// runs whenever the value actually changes, starting from the empty-string default.
        /// </summary>
        public static readonly BindableProperty PinProperty = BindableProperty.Create(
            nameof(Pin), typeof(string), typeof(PinView), string.Empty,
            BindingMode.TwoWay, propertyChanged: OnPinChanged);

        public static readonly BindableProperty ButtonSizeProperty = BindableProperty.Create(
            nameof(ButtonSize), typeof(double), typeof(PinView), 48.0,
            BindingMode.OneWay);

        public static readonly BindableProperty ButtonCornerRadiusProperty = BindableProperty.Create(
            nameof(ButtonCornerRadius), typeof(int), typeof(PinView), 8,
            BindingMode.OneWay);

        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(
            nameof(ButtonColor), typeof(Color), typeof(PinView), Color.FromArgb("#10FFFFFF"),
            BindingMode.OneWay);

        public static readonly BindableProperty ButtonTextColorProperty = BindableProperty.Create(
            nameof(ButtonTextColor), typeof(Color), typeof(PinView), Colors.White,
            BindingMode.OneWay);

        /// <summary>
        /// No binding mode is given, so it defaults to OneWay; the default ImageSource is created
        /// once when the static field initializes and is shared by every PinView that keeps the
        /// default.
        /// </summary>
        public static readonly BindableProperty BiometricButtonImageSourceProperty = BindableProperty.Create(
            nameof(BiometricButtonImageSource), typeof(ImageSource), typeof(PinView),
            ImageSource.FromResource("biometricIcon.png"));

        public static readonly BindableProperty DeleteButtonImageSourceProperty = BindableProperty.Create(
            nameof(DeleteButtonImageSource), typeof(ImageSource), typeof(PinView),
            ImageSource.FromResource("backspace.png"));

        /// <summary>
        /// A null default means no biometric command is set unless one is bound.
        /// </summary>
        public static readonly BindableProperty BiometricCommandProperty =
         BindableProperty.Create(
        nameof(BiometricCommand),
        typeof(ICommand),
        typeof(PinView),
        null,
        BindingMode.OneWay);
    }
