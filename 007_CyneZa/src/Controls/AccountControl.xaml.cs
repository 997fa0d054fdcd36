/*
 * A tappable account tile that exposes its title and regular text, two password flags and a
 * command as bindable properties. Pressing and releasing the inner button only changes the frame's
 * background brightness, and a click forwards to the bound command. The command runs with
 * CommandParameter, and only when it accepts that parameter.
 */
using CommunityToolkit.Maui.Controls;
using CyneZa.Converters;

namespace CyneZa.Controls;

public partial class AccountControl : ContentView
{
    #region BindableProperty
    /// <summary>
    /// Each property is registered with this type as owner and a default of null or false, so an
    /// unset property reads as null or false.
    /// </summary>
    public static readonly BindableProperty TitleTextProperty =
        BindableProperty.Create(nameof(TitleText), typeof(string), typeof(AccountControl), default);

    public string TitleText
    {
        get { return (string)GetValue(TitleTextProperty); }
        set { SetValue(TitleTextProperty, value); }
    }

    public static readonly BindableProperty RegularTextProperty =
        BindableProperty.Create(nameof(RegularText), typeof(string), typeof(AccountControl), default);

    public string RegularText
    {
        get { return (string)GetValue(RegularTextProperty); }
        set { SetValue(RegularTextProperty, value); }
    }

    /// <summary>
    /// This code-behind never reads the two boolean flags; they only carry values for the view.
    /// </summary>
    public static readonly BindableProperty IsPasswordBasedProperty =
        BindableProperty.Create(nameof(IsPasswordBased), typeof(bool), typeof(AccountControl), default);
    public bool IsPasswordBased
    {
        get { return (bool)GetValue(IsPasswordBasedProperty); }
        set { SetValue(IsPasswordBasedProperty, value); }
    }

    public static readonly BindableProperty IsPasswordMissingProperty =
        BindableProperty.Create(nameof(IsPasswordMissing), typeof(bool), typeof(AccountControl), default);
    public bool IsPasswordMissing
    {
        get { return (bool)GetValue(IsPasswordMissingProperty); }
        set { SetValue(IsPasswordMissingProperty, value); }
    }

    /// <summary>
    /// The change callback receives the new command only when the new value is an ICommand;
    /// clearing the binding to null skips it.
    /// </summary>
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(AccountControl), default,
            propertyChanged: OnCommandPropertyChanged);

    public System.Windows.Input.ICommand Command
    {
        get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(AccountControl), default);

    public object CommandParameter
    {
        get { return GetValue(CommandParameterProperty); }
        set { SetValue(CommandParameterProperty, value); }
    }
    #endregion

    public AccountControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Pressing lightens the frame with a more opaque white, giving visual feedback while the
    /// finger is down.
    /// </summary>
    private void button_Pressed(object sender, EventArgs e)
    {
        frame.BackgroundColor = Color.FromArgb("#33FFFFFF");
    }

    /// <summary>
    /// Releasing puts back the fainter white. A press must be followed by a release, or the
    /// highlight stays.
    /// </summary>
    private void button_Released(object sender, EventArgs e)
    {
        frame.BackgroundColor = Color.FromArgb("#0DFFFFFF");;
    }

    private void button_Clicked(object sender, EventArgs e)
    {
        // With no command bound, a click is ignored rather than throwing.
        if (Command is null)
        {
            // Nothing to do
            return;
        }

        // The same CommandParameter goes to both CanExecute and Execute, so a command that refuses
        // the parameter is silently not run.
        if (Command.CanExecute(CommandParameter))
        {
            Command.Execute(CommandParameter);
        }
    }

    private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is AccountControl ctrl && newValue is System.Windows.Input.ICommand cmd)
        {
            ctrl.Command = cmd;
        }
    }
}
