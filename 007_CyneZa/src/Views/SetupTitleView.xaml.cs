/*
 * A header view for setup screens that exposes its title text, two parts of regular text, back and
 * cancel button flags and a cancel command as bindable properties. Each CLR property only reads or
 * writes its BindableProperty, so bindings and code see the same stored value. A click handler
 * asks the page of the app's first window to handle a back press.
 */
using Microsoft.Maui.Controls;
using System.Windows.Input;
using Application = Microsoft.Maui.Controls.Application;

namespace CyneZa.Views;

public partial class SetupTitleView : ContentView
{
    public SetupTitleView() => InitializeComponent();

    #region Bindable properties

    /// <summary>
    /// Every property here defaults to two-way binding, so a value the view itself writes also
    /// flows back to the bound source.
    /// </summary>
    public static readonly BindableProperty TitleTextProperty =
        BindableProperty.Create(nameof(TitleText), typeof(string), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

    public static readonly BindableProperty FirstPartOfRegularTextProperty =
        BindableProperty.Create(nameof(FirstPartOfRegularText), typeof(string), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

    public static readonly BindableProperty SecondPartOfRegularTextProperty =
        BindableProperty.Create(nameof(SecondPartOfRegularText), typeof(string), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

    public static readonly BindableProperty HasBackButtonProperty =
        BindableProperty.Create(nameof(HasBackButton), typeof(bool), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

    public static readonly BindableProperty HasCancelButtonProperty =
        BindableProperty.Create(nameof(HasCancelButton), typeof(bool), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);

    /// <summary>
    /// This is the only property with a change callback, and that callback writes the new command
    /// back through CancelCommand.
    /// </summary>
    public static readonly BindableProperty CancelCommandProperty =
        BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(SetupTitleView), defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnCommandPropertyChanged);

    #endregion Bindable properties

    #region Properties

    public string TitleText
    {
        get => (string)GetValue(TitleTextProperty);
        set => SetValue(TitleTextProperty, value);
    }

    public string FirstPartOfRegularText
    {
        get => (string)GetValue(FirstPartOfRegularTextProperty);
        set => SetValue(FirstPartOfRegularTextProperty, value);
    }

    public string SecondPartOfRegularText
    {
        get => (string)GetValue(SecondPartOfRegularTextProperty);
        set => SetValue(SecondPartOfRegularTextProperty, value);
    }

    public bool HasBackButton
    {
        get => (bool)GetValue(HasBackButtonProperty);
        set => SetValue(HasBackButtonProperty, value);
    }

    public bool HasCancelButton
    {
        get => (bool)GetValue(HasCancelButtonProperty);
        set => SetValue(HasCancelButtonProperty, value);
    }

    public ICommand CancelCommand
    {
        get => (ICommand)GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }

    #endregion Properties

    /// <summary>
    /// This targets Application.Current.Windows[0], not the page hosting this view. With several
    /// windows open, the back press always goes to the first window's page.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        Application.Current.Windows[0].Page.SendBackButtonPressed();
    }

    /// <summary>
    /// The callback acts only when the new value is a non-null ICommand. Setting CancelCommand to
    /// null or to another type does nothing here.
    /// </summary>
    static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SetupTitleView button && newValue is ICommand command)
            button.CancelCommand = command;
    }
}
