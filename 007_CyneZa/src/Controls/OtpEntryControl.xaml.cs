/*
 * Shows one OTP account row and reports the user's touches. Its bindable properties carry issuer,
 * account name, code, end time, the view model and two commands. Pressing and releasing the button
 * brighten and dim the frame background. A click runs Command with CommandParameter. A tap on the
 * code copies it to the clipboard, gives a short vibration and then runs OtpCopiedCommand.
 */
using CyneZa.ViewModels.OtpViewModels;
using System.Windows.Input;

namespace CyneZa.Controls;

public partial class OtpEntryControl
{
    #region bindable properties

    public static readonly BindableProperty IssuerProperty = BindableProperty.Create(nameof(Issuer), typeof(string), typeof(OtpEntryControl), defaultBindingMode: BindingMode.OneWay);
    public static readonly BindableProperty AccountNameProperty = BindableProperty.Create(nameof(AccountName), typeof(string), typeof(OtpEntryControl), defaultBindingMode: BindingMode.OneWay);
    public static readonly BindableProperty OtpCodeProperty = BindableProperty.Create(nameof(OtpCode), typeof(string), typeof(OtpEntryControl), defaultBindingMode: BindingMode.OneWay);
    public static readonly BindableProperty EndTimeProperty = BindableProperty.Create(nameof(EndTime), typeof(int), typeof(OtpEntryControl), defaultBindingMode: BindingMode.OneWay);
    /// <summary>
    /// Command has no default binding mode given, unlike the display properties, and it reports
    /// changes through OnCommandPropertyChanged.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(OtpEntryControl), propertyChanged: OnCommandPropertyChanged);
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(OtpEntryControl));
    public static readonly BindableProperty OtpEntryProperty = BindableProperty.Create(nameof(OtpEntry), typeof(OtpViewModel), typeof(OtpEntryControl), defaultBindingMode: BindingMode.OneWay);
    public static readonly BindableProperty OtpCopiedCommandProperty =
        BindableProperty.Create(nameof(OtpCopiedCommand), typeof(ICommand), typeof(OtpEntryControl), propertyChanged: OnOtpCopiedCommandPropertyChanged);

    public string Issuer
    {
        get => (string)GetValue(IssuerProperty);
        set => SetValue(IssuerProperty, value);
    }
    public string AccountName
    {
        get => (string)GetValue(AccountNameProperty);
        set => SetValue(AccountNameProperty, value);
    }
    public string OtpCode
    {
        get => (string)GetValue(OtpCodeProperty);
        set => SetValue(OtpCodeProperty, value);
    }
    public int EndTime
    {
        get => (int)GetValue(EndTimeProperty);
        set => SetValue(EndTimeProperty, value);
    }
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }
    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }
    public OtpViewModel OtpEntry
    {
        get => (OtpViewModel)GetValue(OtpEntryProperty);
        set => SetValue(OtpEntryProperty, value);
    }
    public ICommand OtpCopiedCommand
    {
        get => (ICommand)GetValue(OtpCopiedCommandProperty);
        set => SetValue(OtpCopiedCommandProperty, value);
    }

    #endregion

    public OtpEntryControl()
    {
        InitializeComponent();
    }

    private void button_Pressed(object sender, EventArgs e)
    {
        // The #AARRGGBB value is white with alpha 0x33, brighter than the 0x0D that Release
        // restores.
        frame.BackgroundColor = Color.FromArgb("#33FFFFFF");
    }

    private void button_Released(object sender, EventArgs e)
    {
        Release();
    }

    private void button_Clicked(object sender, EventArgs e)
    {
        // With no bound command, a click only gives the press and release highlight.
        if (Command is null)
            return;

        // CanExecute is checked against the same CommandParameter that Execute then receives. When
        // it returns false, the click does nothing.
        if(Command.CanExecute(CommandParameter))
            Command.Execute(CommandParameter);
    }

    static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback writes back the value SetValue has just stored. Writing an equal value
        // raises no further change, so this does not recurse.
        if (bindable is OtpEntryControl control && newValue is ICommand command)
        {
            control.Command = command;
        }
    }


    /// <summary>
    /// Works the same way as OnCommandPropertyChanged: an equal value written back causes no
    /// further change.
    /// </summary>
    static void OnOtpCopiedCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is OtpEntryControl control && newValue is ICommand command)
        {
            control.OtpCopiedCommand = command;
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // The clipboard write is awaited first, so the vibration and the copied command follow
        // only after it finishes. A null OtpCode is passed on to the clipboard unchanged.
        await Clipboard.SetTextAsync(OtpCode);
        // Vibration is skipped on devices that report no support, and the copy still completes.
        if (Vibration.Default.IsSupported)
            Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(50));
        // The command receives null, and CanExecute is not checked first.
        OtpCopiedCommand?.Execute(null);
    }

    public void Release()
    {
        frame.BackgroundColor = Color.FromArgb("#0DFFFFFF");
    }
}
